using System.Text.Json.Nodes;
using Zalrator.Domain.Entities;

namespace RenraVel.Services.LocalRepositories;

/// <summary>
/// What of a lookup result is kept in Word.LookupJson: the result as the lookup returned it, less
/// its internal fields, those whose names start with "_" (at any depth). A value that is not JSON
/// is not kept.
/// </summary>
public static class LookupInternalFieldPolicy
{
    public static void SanitizeWordLookupJson(Word word)
    {
        if (string.IsNullOrWhiteSpace(word.LookupJson))
            return;
        JsonNode node;
        try { node = JsonNode.Parse(word.LookupJson); }
        catch (System.Text.Json.JsonException) { word.LookupJson = null; return; }
        Strip(node);
        word.LookupJson = node?.ToJsonString();
    }

    private static void Strip(JsonNode node)
    {
        switch (node)
        {
            case JsonObject obj:
                foreach (var name in obj.Select(p => p.Key).Where(k => k.StartsWith('_')).ToList())
                    obj.Remove(name);
                foreach (var (_, child) in obj)
                    Strip(child);
                break;
            case JsonArray array:
                foreach (var child in array)
                    Strip(child);
                break;
        }
    }
}
