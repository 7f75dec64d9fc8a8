// Stand-in for I2 Localization (namespace I2.Loc): LocalizationManager.GetTranslation from the flat terms file Resources/I2Languages.
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static Dictionary<string, string> terms;

        // The term's text, or the term itself when the terms file lacks it.
        public static string GetTranslation(string Term)
        {
            if (terms == null) {
                TextAsset asset = Resources.Load<TextAsset>("I2Languages");
                if (asset == null) {
                    return Term;
                }
                terms = JsonConvert.DeserializeObject<Dictionary<string, string>>(asset.text) ?? new Dictionary<string, string>();
            }
            string text;
            if (Term != null && terms.TryGetValue(Term, out text)) {
                return text;
            }
            return Term;
        }
    }
}
