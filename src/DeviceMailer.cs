/*
 * Opens the device's mail app with the address, subject and body filled in, through a mailto URL.
 */
using System;
using UnityEngine;

public static class DeviceMailer
{
    public const string SUPPORT_MAIL = "support@solitaire-together.example";

    public static void WriteMail(string address, string subject, string body)
    {
        // The subject and body are escaped so that spaces, & and ? can't break the query.
        Application.OpenURL("mailto:" + address + "?subject=" + Uri.EscapeDataString(subject) + "&body=" + Uri.EscapeDataString(body));
    }
}
