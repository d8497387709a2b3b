/*
 * Looks up localized strings by key in a table that is loaded from Resources, for the current
 * language, on first use.
 */
using System;
using UnityEngine;

public class Localization : SSingleton<Localization>
{
    [Serializable]
    public class StringsTable : SerializableDictionary<string, string> { }

    public class Strings : ScriptableObject
    {
        public StringsTable strings;
    }

    private Strings table;

    public LanguageCode CurrentLanguage { get; private set; } = LanguageCode.EN;

    public static string Value(string key, bool warnIfNoKey = false)
    {
        // The table loads only once, from Localization/EN while the language is English.
        if (I.table == null)
            I.table = Resources.Load<Strings>("Localization/" + I.CurrentLanguage);

        string value;
        if (I.table.strings.TryGetValue(key, out value))
            return value;

        if (warnIfNoKey)
            Debug.LogWarning("Localization key not found: " + key);
        // A missing key returns the key itself, so the UI shows the key rather than blank text.
        return key;
    }
}
