/*
 * Runs a GET request as a coroutine on this singleton and passes the callback a success flag plus
 * either the response body or the error text.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;

public class HttpManager : UnitySingleton<HttpManager> {
	public HttpManager() {
    }

    public void DoGet(string url, System.Action<bool, string> action) {
        StartCoroutine(GetText(url, action));
    }

    IEnumerator GetText(string httpGetUrl, System.Action<bool, string> httpGetAction) {
        UnityWebRequest www = UnityWebRequest.Get(httpGetUrl);
        yield return www.SendWebRequest();

        bool success = true;
        string text;
        if (www.isNetworkError || www.isHttpError) {
            success = false;
            text = www.error;
        } else {
            text = www.downloadHandler.text;
        }

        if(httpGetAction != null) {
            httpGetAction(success, text);
        }
    }
}
