/*
 * Translates the visible text of an HTML string while keeping its markup. The page is parsed with
 * AngleSharp, and the direct text nodes of every element that is not opted out are collected in
 * document order. Their texts go to the caller's batch delegate in bounded chunks, and the results
 * are written back into the same node objects before the document is serialized again.
 * Placeholders such as {0} or %s are wrapped into ‹base64› tokens before sending and restored
 * afterwards, so the translator only sees opaque tokens.
 */
using AngleSharp;
using AngleSharp.Dom;
using AngleSharp.Io;
using AngleSharp.Text;
using System.Text;
using System.Text.RegularExpressions;
using IText = AngleSharp.Dom.IText; // Microsoft.Maui.IText is in scope too

namespace RenraVel.Services.Translators;

public sealed class HtmlDomTranslator : IHtmlDomTranslator
{
    // 跳過的標籤（程式碼/旁註/鍵盤/樣本）
    private static readonly HashSet<string> SkipTags = new(StringComparer.OrdinalIgnoreCase)
    {
        "CODE", "PRE", "RT", "KBD", "SAMP", "VAR", "SCRIPT", "STYLE"
    };

    // 變數/佔位符（簡化版）：{user}, {0}、$1、%s、%d
    private static readonly Regex Placeholder = new(@"\{[^\}]*\}|\$\d+|%[sd]", RegexOptions.Compiled);

    public async Task<string> TranslateAsync(
        string html,
        string transLang,               // 目標語言（例如 zh-Hant）
        string sourceLang,              // 來源語言（例如 en）
        Func<IReadOnlyList<string>, Task<IReadOnlyList<string>>> translateBatch, // 你的翻譯器
        CancellationToken ct = default)
    {
        // Blank input is returned as given, without parsing or serializing.
        if (string.IsNullOrWhiteSpace(html)) return html;

        // 安全解析
        var config = Configuration.Default;
        var context = BrowsingContext.New(config);
        var doc = await context.OpenAsync(req => req.Content(html), ct);

        // 找出要翻的文字節點
        // 注意不要用materialize，因為只是照reference取
        List<IText> nodes = new();
        // doc.All visits every element, so opt-outs apply only to an element's own direct text: a
        // span nested inside a PRE or a translate="no" element is judged on its own tag and
        // attributes.
        foreach (var el in doc.All)
        {
            // 尊重 translate="no" & class="notranslate"
            if (el.HasAttribute("translate") &&
                el.GetAttribute("translate")?.Equals("no", StringComparison.OrdinalIgnoreCase) == true)
                continue;
            if (el.ClassList.Contains("notranslate"))
                continue;

            // 跳過特定標籤直屬的文字內容
            if (SkipTags.Contains(el.TagName))
                continue;

            foreach (var tn in el.ChildNodes.OfType<IText>())
            {
                if (string.IsNullOrWhiteSpace(tn.Data)) continue;
                nodes.Add(tn);
            }
        }
        // The return is the serialized root element, so even this path gives back the
        // html/head/body tree the HTML parser builds around a fragment.
        if (nodes.Count == 0) return doc.DocumentElement.OuterHtml;

        // 聚批
        var batches = MakeBatches(nodes.Select(n => n.Data).ToList(),
                                  maxCount: 60, maxChars: 2500);

        // globalIndex pairs translations with nodes, because batches keep the order of nodes and
        // each batch's result list is forced to the batch's length.
        int globalIndex = 0;
        foreach (var batch in batches)
        {
            // 簡易佔位符保護：包起來避免被翻譯器破壞（你也可改成自訂 token）
            var protectedBatch = batch.Select(ProtectPlaceholders).ToList();

            var translated = await translateBatch(protectedBatch);
            // On a count mismatch every item is re-sent alone; an empty reply keeps the protected
            // source text, so the write-back below still lines up one to one.
            if (translated.Count != protectedBatch.Count)
            {
                // fallback：逐條翻
                var fixedList = new List<string>(protectedBatch.Count);
                for (int i = 0; i < protectedBatch.Count; i++)
                {
                    var one = await translateBatch(new[] { protectedBatch[i] });
                    fixedList.Add(one.FirstOrDefault() ?? protectedBatch[i]);
                }
                translated = fixedList;
            }

            // 還原佔位符 + 寫回
            for (int i = 0; i < translated.Count; i++)
            {
                var text = UnprotectPlaceholders(translated[i]);
                nodes[globalIndex++].Data = text;
            }
        }

        return doc.DocumentElement.OuterHtml;
    }

    private static IEnumerable<List<string>> MakeBatches(IReadOnlyList<string> src, int maxCount, int maxChars)
    {
        // Starts a new batch when the current one already holds 60 items or the next string would
        // pass 2500 characters: lengths 1000, 1000, 800 give batches [1000, 1000] and [800].
        var cur = new List<string>(maxCount);
        int chars = 0;
        foreach (var s in src)
        {
            var len = s.Length;
            if (cur.Count >= maxCount || chars + len > maxChars)
            {
                yield return cur;
                cur = new List<string>(maxCount);
                chars = 0;
            }
            cur.Add(s);
            chars += len;
        }
        if (cur.Count > 0) yield return cur;
    }

    // 把 {user} / $1 / %s 等佔位符暫時編碼
    private static string ProtectPlaceholders(string s)
        => Placeholder.Replace(s, m => "‹" + Convert.ToBase64String(Encoding.UTF8.GetBytes(m.Value)) + "›");

    /// <summary>
    /// A token whose content fails base64 decoding is left as it was, so a translator that mangles
    /// a token leaves it visible instead of failing the page.
    /// </summary>
    private static string UnprotectPlaceholders(string s)
        => Regex.Replace(s, @"‹([A-Za-z0-9+/=]+)›", m =>
        {
            try
            {
                var bytes = Convert.FromBase64String(m.Groups[1].Value);
                return Encoding.UTF8.GetString(bytes);
            }
            catch { return m.Value; }
        });
}
