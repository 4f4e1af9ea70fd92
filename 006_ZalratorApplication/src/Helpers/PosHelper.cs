namespace Zalrator.Application.Helpers;

/// <summary>
/// 集中管理「詞性 POS」格式化與 UI icon，避免在多個 services 重複實作。
///
/// <para>注意：</para>
/// <para>1) 這裡只做 <b>presentation 用途</b>（CEFR header/section 顯示）。</para>
/// <para>2) 你們之後會把 POS 正規化成 `Pos.PosTag`（Core POS）。屆時此 Helper
/// 可以再改成吃 <c>PosTag posTag</c>，但現在先保持向後相容（接受 string）。</para>
/// </summary>
public static class PosHelper
{
    /// <summary>
    /// 將常見的 POS 字串（noun/verb/adj...）轉成更短的顯示格式（n./v./adj...）。
    /// </summary>
    /// <param name="pos">原始 POS 字串。</param>
    /// <returns>正規化後的 POS 顯示字串。</returns>
    public static string NormalizePos(string pos)
        => pos?.ToLowerInvariant() switch
        {
            "noun" => "n.",
            "verb" => "v.",
            "adj" or "adjective" => "adj.",
            "adv" or "adverb" => "adv.",
            _ => pos?.ToLowerInvariant() ?? ""
        };
}
