/*
 * Shared Json.NET settings for all SKJson calls. Date-like strings stay strings rather than being
 * parsed into dates. Deserialization replaces objects and collections instead of adding to ones a
 * constructor already made.
 */
using Newtonsoft.Json;

public static class SKJson
{
    private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
    {
        DateParseHandling = DateParseHandling.None,
        ObjectCreationHandling = ObjectCreationHandling.Replace
    };

    public static T FromJson<T>(string json)
    {
        return JsonConvert.DeserializeObject<T>(json, settings);
    }

    public static string ToJson(object obj)
    {
        return JsonConvert.SerializeObject(obj, settings);
    }
}
