// Stand-in for UnityEngine (Unity engine): JsonUtility, handing on to Newtonsoft.Json
using System;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class JsonUtility
    {
        public static T FromJson<T>(string json) { return (T)FromJson(json, typeof(T)); }

        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            // Newtonsoft also fills properties and dictionaries, which Unity skips.
            return JsonConvert.DeserializeObject(json, type);
        }
    }
}
