/*
 * Serializes a model to JSON, sends it with a JSON content-type header to a URL, and passes the
 * response text to a success or error callback. Execute creates a new GameObject to carry this
 * component so the request can run as a coroutine, and that GameObject is destroyed once a
 * callback has run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GetAsyncCall : MonoBehaviour
{
    public static void Execute(string url, object model, Action<string> success, Action<string> error)
    {
        var gameObject = new GameObject();
        var component = gameObject.AddComponent<GetAsyncCall>();
        component.Call(url, model, success, error);
    }

    private void Call(string url, object model, Action<string> success, Action<string> error)
    {
        // Coroutines run on a MonoBehaviour, so Execute needs a live component to host this one.
        StartCoroutine(GetCall(url, model, success, error));
    }

    public IEnumerator GetCall(string url, object model, 
        Action<string> success, 
        Action<string> error)
    {
        var headers = new Dictionary<string, string> { { "Content-Type","application/json"} };
        using var request = new WWW(url, Encoding.UTF8.GetBytes(LitJson.JsonMapper.ToJson(model)), headers);
        // Polls once per frame at end of frame until the request finishes.
        while (!request.isDone)
        {
            yield return new WaitForEndOfFrame();
        }

        if (!string.IsNullOrEmpty(request.error))
        {
            // The error callback receives the error string and the response body, joined by ", ".
            if (error != null)
                error(request.error + ", " + request.text);
        }
        else
        {
            if (success != null)
                success(request.text);
        }
        // Runs after either callback, on both the error and success paths.
        Destroy(gameObject);
    }
}
