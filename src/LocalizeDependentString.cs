/*
 * Serializable map from each language to its text.
 */
using System;

[Serializable]
public class LocalizeDependentString : SerializableDictionary<LanguageCode, string> { }
