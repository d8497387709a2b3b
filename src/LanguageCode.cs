/// <summary>
/// Languages that have a localization table.
/// </summary>
public enum LanguageCode
{
    EN
}
