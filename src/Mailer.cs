/*
 * Builds a support email by prefixing the caller's text with the player id, project type and app
 * version, then passes it to DeviceMailer with its support address.
 */
using UnityEngine;

public static class Mailer {

#region Attributes

    private const string SUPPORT_SUBJECT_KEY = "Problem type";
    private const string PROJECT_TYPE = "Solitaire";

#endregion

#region Public

    public static void Send(string content) {
        // A blank line separates this header from the caller's content.
        string message = "User id: " + SaveManager.GetPlayerGuid() +
                         "\nProject type : " + PROJECT_TYPE +
                         "\nClientVersion: " + Application.version +
                         "\n\n" +
                         content;

        DeviceMailer.WriteMail(DeviceMailer.SUPPORT_MAIL, SUPPORT_SUBJECT_KEY, message);
    }

#endregion
}
