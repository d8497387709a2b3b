/*
 * Every five seconds it polls an HTTP endpoint built from title settings and keeps a Connected
 * flag. When a poll fails while the flag is set, the flag is cleared and connectionLostAction
 * fires once. A later successful poll, or a loaded profile, sets the flag again.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

public class Pinger : SingleScript<Pinger>
{
    const float pingPeriod = 5f;

    public Action connectionLostAction = delegate { };

    public bool Connected { get; private set; } = true;

    void Start()
    {
        PlayerProfile.playerProfileGot += () => Connected = true; // a login that loads the profile has reached the back end
        StartCoroutine(PingCoroutine());
    }

    IEnumerator PingCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(pingPeriod);
            var settings = PlayfabTitleData.Settings;
            // Polling waits until title data supplies a base URL.
            if (settings == null || string.IsNullOrEmpty(settings.MLabBaseUrl))
                continue;

            var url = settings.MLabBaseUrl + settings.MLabDBName + "/collections/SKMiscData?c=true&apiKey=" + settings.MLabKey;
            using var req = new UnityWebRequest(url, "GET", new DownloadHandlerBuffer(), null);
            yield return req.Send();

            bool answered = string.IsNullOrEmpty(req.error);
            // Only the change from connected to failed raises the action, so a run of failed polls
            // raises it once.
            if (Connected && !answered)
            {
                Connected = false;
                connectionLostAction();
            }
            else if (answered)
            {
                Connected = true;
            }
        }
    }
}
