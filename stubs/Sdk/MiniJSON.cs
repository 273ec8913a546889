// Stand-in for the MiniJSON helper shipped with the sign-in SDK: jsonEncode writes tables, lists, strings, numbers,
// booleans and null as JSON, handing on to System.Text.Json.
using System.Text.Encodings.Web;
using System.Text.Json;

public static class MiniJSON
{
    public static string jsonEncode(object json)
    {
        return JsonSerializer.Serialize(json, new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping });
    }
}
