/*
 * Builds lexeme keys of the form "lang:token" and the text normalizations behind them.
 */
namespace Zalrator.Application.Helpers;

using System;
using System.Linq;
using System.Text;

public static class LexemeHelper
{
    public static string MakeLexemeKey(string lang, string surface, string? lemma = null, string? dictionaryForm = null)
    {
        // prefer dictionary form first (ko), then lemma, then surface
        var item = !string.IsNullOrWhiteSpace(dictionaryForm)
            ? dictionaryForm
            : !string.IsNullOrWhiteSpace(lemma)
                ? lemma
                : surface;

        // The chosen form has '／' turned into a space and NUL removed, then is trimmed, lowercased
        // and has space runs collapsed, so ("ja-JP", "Foo  Bar") gives "ja:foo bar".
        var token = NormalizeSurface(item);
        return $"{LangHelper.NormalizeLang(lang)}:{token}";
    }



    public static string NormalizeSurface(string text)
    {
        text = text.Replace('／', ' '); //標點符號有時因為斷詞問題，會標成'／'，需將異常斷詞修正為空白 ' '
        return string.Join(' ', text.Replace("\u0000", "").Trim().ToLowerInvariant()
            .Split(' ',
                StringSplitOptions.RemoveEmptyEntries)) ?? "";
    }

    /// <summary>
    /// Unlike NormalizeSurface, this also applies NFKC, so fullwidth letters fold to ASCII, and a
    /// null lemma gives an empty string.
    /// </summary>
    public static string NormLemma(string lemma) => (lemma ?? "")
            .Replace("\u0000", "")
            .Trim()
            .Normalize(NormalizationForm.FormKC) // 可選：Unicode 正規化
            .ToLowerInvariant()
        ;
}
