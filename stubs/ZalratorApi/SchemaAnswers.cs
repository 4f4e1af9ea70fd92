// Part of the server stand-in: what stands in for the language model behind the AI routes. It
// answers JSON that matches the schema the app sends, filled from the request's own text: arrays of
// sentences split at sentence ends (a "Name: line" keeps its speaker), of words split at non-letters
// (less the request's excluded terms, no more than its desiredCount), of phrases and chunks split at commas and the like; a
// translation field gets the stand-in translation (CloudRoutes.Translate), ids the sentence's uid,
// numbers the position, an enum its first value (a level one by the text's length).
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;

namespace ZalratorApi;

public static partial class SchemaAnswers
{
    private sealed record Piece(string Text, string Uid, int Index, string Speaker = null, List<Piece> Parts = null);

    private sealed record Ask(string LangTarget, string LangNative, HashSet<string> Excluded, int DesiredCount = 0);

    public static string Answer(JsonElement schema, string system, JsonElement user, string langTarget)
    {
        var units = new List<Piece>();
        var excluded = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        CollectUnits(user, null, units, excluded);
        var native = user.ValueKind == JsonValueKind.Object && user.TryGetProperty("nativeLanguage", out var n) && n.ValueKind == JsonValueKind.String
            ? n.GetString()
            : NativeInPrompt().Match(system) is { Success: true } m ? m.Groups[1].Value : "native";
        var root = new Piece(string.Join("\n", units.Select(u => u.Text)), units.Count == 1 ? units[0].Uid : null, 0, Parts: units);
        var desired = user.ValueKind == JsonValueKind.Object && user.TryGetProperty("desiredCount", out var d) && d.ValueKind == JsonValueKind.Number ? d.GetInt32() : 0;
        return Fill(schema, "", root, new Ask(langTarget ?? "", native, excluded, desired)).ToJsonString();
    }

    /// <summary>
    /// The texts of the request: each object with a uid and a text (a lesson's sentence), else each
    /// string under a text-like name, else the request itself when it is a string.
    /// </summary>
    private static void CollectUnits(JsonElement e, string name, List<Piece> units, HashSet<string> excluded)
    {
        switch (e.ValueKind)
        {
            case JsonValueKind.String when name == null || TextNames.Contains(name):
                units.Add(new Piece(e.GetString(), null, units.Count));
                break;
            case JsonValueKind.Array when name != null && name.StartsWith("exclude", StringComparison.OrdinalIgnoreCase):
                excluded.UnionWith(e.EnumerateArray().Where(x => x.ValueKind == JsonValueKind.String).Select(x => x.GetString()));
                break;
            case JsonValueKind.Array:
                foreach (var x in e.EnumerateArray())
                    CollectUnits(x, name, units, excluded);
                break;
            case JsonValueKind.Object:
                var props = e.EnumerateObject().ToList();
                var uid = props.FirstOrDefault(p => p.Name.Contains("uid", StringComparison.OrdinalIgnoreCase) && p.Value.ValueKind == JsonValueKind.String);
                var text = props.FirstOrDefault(p => TextNames.Contains(p.Name) && p.Value.ValueKind == JsonValueKind.String);
                if (uid.Value.ValueKind == JsonValueKind.String && text.Value.ValueKind == JsonValueKind.String)
                {
                    units.Add(new Piece(text.Value.GetString(), uid.Value.GetString(), units.Count));
                    break;
                }
                foreach (var p in props)
                    CollectUnits(p.Value, p.Name, units, excluded);
                break;
        }
    }

    private static readonly HashSet<string> TextNames = new(StringComparer.OrdinalIgnoreCase)
        { "rawText", "content", "text", "target", "sentence", "sentences", "user_selected_text" };

    private static JsonNode Fill(JsonElement schema, string name, Piece piece, Ask ask)
    {
        if (schema.TryGetProperty("enum", out var choices))
        {
            var all = choices.EnumerateArray().ToList();
            var at = name.Contains("level", StringComparison.OrdinalIgnoreCase) ? Math.Min(Words(piece.Text).Count / 8, all.Count - 1) : 0;
            return JsonNode.Parse(all[at].GetRawText());
        }
        var type = schema.TryGetProperty("type", out var t)
            ? t.ValueKind == JsonValueKind.Array ? t.EnumerateArray().Select(x => x.GetString()).First(x => x != "null") : t.GetString()
            : "string";
        switch (type)
        {
            case "object":
                var obj = new JsonObject();
                if (schema.TryGetProperty("properties", out var props))
                    foreach (var p in props.EnumerateObject())
                        obj[p.Name] = Fill(p.Value, p.Name, piece, ask);
                return obj;
            case "array":
                var items = schema.GetProperty("items");
                var parts = Split(piece, name, ask);
                if (schema.TryGetProperty("maxItems", out var max))
                    parts = parts.Take(max.GetInt32()).ToList();
                if (ask.DesiredCount > 0 && name is "words" or "phrases")
                    parts = parts.Take(ask.DesiredCount).ToList();
                while (schema.TryGetProperty("minItems", out var min) && parts.Count < min.GetInt32())
                    parts.Add(piece with { Index = parts.Count });
                return new JsonArray(parts.Select(p => Fill(items, name, p, ask)).ToArray());
            case "integer" or "number":
                if (Regex.IsMatch(name, "number|index|order", RegexOptions.IgnoreCase))
                    return piece.Index + 1;
                var count = Words(piece.Text).Count;
                if (schema.TryGetProperty("minimum", out var lo)) count = Math.Max(count, lo.GetInt32());
                if (schema.TryGetProperty("maximum", out var hi)) count = Math.Min(count, hi.GetInt32());
                return count;
            case "boolean":
                return false;
            default:
                return Text(name, piece, ask);
        }
    }

    private static string Text(string name, Piece piece, Ask ask)
    {
        var n = name.ToLowerInvariant();
        if (n.Contains("uid") || n == "id" || n.EndsWith("id"))
            return piece.Uid ?? $"{n}-{piece.Index + 1}";
        if (n.StartsWith("lang"))
            return n.Contains("native") ? ask.LangNative : ask.LangTarget;
        if (n.Contains("speaker"))
            return piece.Speaker ?? "";
        var translated = n.Contains("native") || n.Contains("translat") || n.Contains("meaning");
        if (n.Contains("chunks"))
            return string.Join("／", Chunks(piece.Text).Select(c => translated ? CloudRoutes.Translate(c, null, ask.LangNative) : c));
        if (translated)
            return CloudRoutes.Translate(piece.Text, null, ask.LangNative);
        if (n == "lemma")
            return piece.Text.ToLowerInvariant();
        return n is "ipa" or "pos" or "level" or "reason" or "reading" ? "" : piece.Text;
    }

    /// <summary>The pieces an array is filled with, by its name: words, phrases, chunks, uids, else sentences.</summary>
    private static List<Piece> Split(Piece piece, string name, Ask ask)
    {
        var sources = piece.Parts ?? [piece];
        var n = name.ToLowerInvariant();
        IEnumerable<Piece> parts = n.Contains("word")
            ? sources.SelectMany(s => Words(s.Text).Where(w => !ask.Excluded.Contains(w)).Select(w => s with { Text = w, Parts = null }))
                .DistinctBy(p => p.Text.ToLowerInvariant())
            : n.Contains("phrase")
            ? sources.SelectMany(s => Chunks(s.Text).Where(c => Words(c).Count >= 2 && !ask.Excluded.Contains(c)).Select(c => s with { Text = c, Parts = null }))
            : n.Contains("chunk")
            ? sources.SelectMany(s => Chunks(s.Text).Select(c => s with { Text = c, Parts = null }))
            : n.Contains("uid")
            ? sources.Where(s => s.Uid != null).Select(s => s with { Text = s.Uid, Parts = null })
            : sources.SelectMany(Sentences);
        return parts.Select((p, i) => p with { Index = i }).ToList();
    }

    private static IEnumerable<Piece> Sentences(Piece source)
    {
        foreach (var line in (source.Text ?? "").Split('\n', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries))
        {
            var said = SpeakerLine().Match(line);
            var text = said.Success ? said.Groups[2].Value : line;
            foreach (Match s in SentenceEnd().Matches(text))
                if (s.Value.Trim().Length > 0)
                    yield return source with { Text = s.Value.Trim(), Speaker = said.Success ? said.Groups[1].Value.Trim() : "", Parts = null };
        }
    }

    /// <summary>A sentence's chunks: split after commas and the like, longer runs in threes of words.</summary>
    private static List<string> Chunks(string text)
    {
        var chunks = new List<string>();
        foreach (var part in ChunkEnd().Matches(text ?? "").Select(m => m.Value.Trim()).Where(x => x.Length > 0))
        {
            var words = part.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            for (var i = 0; i < words.Length; i += words.Length > 4 ? 3 : words.Length)
                chunks.Add(string.Join(' ', words.Skip(i).Take(words.Length > 4 ? 3 : words.Length)));
        }
        return chunks;
    }

    private static List<string> Words(string text) => WordPattern().Matches(text ?? "").Select(m => m.Value).ToList();

    [GeneratedRegex(@"\p{L}[\p{L}\p{M}'’-]*")]
    private static partial Regex WordPattern();

    [GeneratedRegex(@"[^.!?。！？]+[.!?。！？]*")]
    private static partial Regex SentenceEnd();

    [GeneratedRegex(@"[^,;:、，；：]+[,;:、，；：]?")]
    private static partial Regex ChunkEnd();

    [GeneratedRegex(@"^([^:：]{1,20})[:：]\s*(.+)$")]
    private static partial Regex SpeakerLine();

    [GeneratedRegex(@"LangNative:\s*([A-Za-z][\w-]*)")]
    private static partial Regex NativeInPrompt();
}
