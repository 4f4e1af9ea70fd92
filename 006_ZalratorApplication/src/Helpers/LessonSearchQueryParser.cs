/*
 * Splits a search string into hashtags, found by HashtagHelper.Extract, and plain keywords: the
 * tags are removed from the text case-insensitively, longest first, and whatever remains is split
 * on spaces into keywords.
 */
using Zalrator.Data.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Zalrator.Application.Helpers;

public static class LessonSearchQueryParser
{
    public static SearchQuery ParseQuery(string query)
    {
        // Null or blank input gives two empty lists rather than null.
        if (string.IsNullOrWhiteSpace(query))
            return new SearchQuery(new List<string>(), new List<string>());

        // 1️⃣ 抓 hashtags
        List<string> tags = HashtagHelper.Extract(query);

        string remain = query;
        // 2️⃣ 移除 hashtags（長的先移除，免得 #jp 切掉 #jpop 的開頭）
        foreach (var tag in tags.OrderByDescending(t => t.Length))
            remain = remain.Replace(tag, "", StringComparison.OrdinalIgnoreCase);

        // 3️⃣ 剩下的當一般關鍵字
        var keywords = remain.Split(' ', StringSplitOptions.RemoveEmptyEntries).ToList();

        return new SearchQuery(tags, keywords);
    }
}
