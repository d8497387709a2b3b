/*
 * Swaps a TextMeshPro font for the matching font of the current language. The provider is one
 * asset, loaded lazily from Resources. UpdateFont takes the part of the text's font name after the
 * last '-' and puts the language prefix in front of it. It then looks that name up in the
 * serialized list and loads the font asset the first time it is asked for.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization.Formatters;
using UnityEngine;

using TMPro;

[CreateAssetMenu(fileName = "FontsForLocalizationProvider", menuName = "Taldador/FontsForLocalizationProvider", order = 0)]
public class FontsForLocalizationProvider : ScriptableObject
{
    private const string CONFIG_FILE_PATH = "FontsForLocalizationProvider";
    #region fields
    [SerializeField] private LocalizeDependentString fontsPrefixes;
    [SerializeField] private List<FontInfo> fontsInfo;

    private static FontsForLocalizationProvider instance;
    #endregion

    #region subtypes
    [Serializable]
    public class FontInfo
    {
        public string name;
        public string path;
        [NonSerialized]
        public TMP_FontAsset font;
    }
    #endregion

    #region singleton
    public static FontsForLocalizationProvider I
    {
        get
        {
            return instance ?? (instance = Resources.Load<FontsForLocalizationProvider>(CONFIG_FILE_PATH));
        }
    }
    #endregion

    public TMP_FontAsset GetByCurrentFontName(string currentFontName)
    {
        string fontName = currentFontName.Split('-').Last();
        LanguageCode lang = Localization.I.CurrentLanguage;
        // Example: current font "Latin-Bold" with prefix "JP" gives "JP-Bold". A name with no '-'
        // is used whole as the suffix. A language with no prefix falls back to EN.
        fontName = GetLocalizedFontPrefix(lang) + '-' + fontName;
        return GetFont(fontName);
    }

    private string GetLocalizedFontPrefix(LanguageCode lang)
    {
        if (fontsPrefixes.ContainsKey(lang))
        {
            return fontsPrefixes[lang];
        }
        else if (fontsPrefixes.ContainsKey(LanguageCode.EN))
        {
            return fontsPrefixes[LanguageCode.EN];
        }
        return null;
    }

    private TMP_FontAsset GetFont(string name)
    {
        FontInfo info = fontsInfo.FirstOrDefault(a => a.name == name);
        if (info != null)
        {
            // The loaded asset is cached on the entry. A failed load leaves it null, so the load
            // is tried again on the next call.
            if(info.font == null)
            {
                info.font = Resources.Load<TMP_FontAsset>(info.path);
            }
            return info.font;
        }
        else
        {
            return null;
        }
    }

    public void UpdateFont(TextMeshProUGUI text)
    {
        var lastFont = GetByCurrentFontName(text.font.name);
        // When no name matches, the text keeps its current font.
        if(lastFont != null)
        {
            text.font = lastFont;
        }
    }
}
