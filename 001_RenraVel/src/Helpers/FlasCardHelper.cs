/*
 * Turns a flashcard and its template into an HTML page for one side of the card.
 * FlashcardElementHelper builds and tests bit masks of FlashcardElement flags. GenerateHtml picks
 * the template's prompt or answer mask, then appends elements in a fixed order: Target, Native,
 * Example, Definition, image. Font sizes follow IsPhone and colours follow
 * AppSettings.ReadingMode. The string extensions strip tags for speech text, encode text and
 * roughly detect markup.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Zalrator.Domain.Entities;
using RenraVel;
using RenraVel.Models;
using RenraVel.Services;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers;


public static class FlashcardElementHelper
{
    /// <summary>判斷某個元素是否在 mask 中</summary>
    public static bool Has(FlashcardElement mask, FlashcardElement element)
        => (mask & element) != 0;

    /// <summary>從 AppSettings 轉換成 Mask</summary>
    public static FlashcardElement FromSettings(
        List<FlashcardElementSetting> settings,
        Func<FlashcardElementSetting, bool> predicate)
    {
        // The mask starts at None and ORs in the Element of every setting the predicate accepts,
        // so repeated elements have no extra effect and an empty list yields None.
        FlashcardElement mask = FlashcardElement.None;
        foreach (var s in settings)
        {
            if (predicate(s))
                mask |= s.Element;
        }
        return mask;
    }
}

public static class HtmlHelper
{
    /// <summary>為快閃卡生產HTML卡片內容</summary>
    public static string GenerateHtml(FlashcardDto card, FlashcardTemplate tpl, bool isAnswerShown)
    {
        // The three classes scale together: 20/25/30px on phones and 30/45/60px otherwise, with s3
        // reserved for the target.
        bool isPhone = DeviceHelper.IsPhone();

        string size1 = isPhone ? "20px" : "30px";
        string size2 = isPhone ? "25px" : "45px";
        string size3 = isPhone ? "30px" : "60px";
        var sb = new StringBuilder();
        sb.Append("<html><head><style>div {line-height: 1.4;}\r\n");
        sb.Append(".s1 { font-size: " + size1 + "; } ");
        sb.Append(".s2 { font-size: " + size2 + "; } ");
        sb.Append(".s3 { font-size: " + size3 + "; color : orange} ");
        // 固定背景與文字，不跟隨系統
        string theme = AppSettings.ReadingMode;
        // Any ReadingMode other than exactly "Light" gives white text on black.
        string bgColor = (theme == "Light") ? "white" : "black";
        string fgColor = (theme == "Light") ? "black" : "white";
        string baseColors = $"background-color:{bgColor};color:{fgColor}";

        sb.Append(@"body { font-family: sans-serif; text-align: center; " + baseColors + "}");
        sb.Append(@"</style></head><body>");

        // 1️⃣ 根據正反面套用 Mask
        FlashcardElement mask = isAnswerShown ? tpl.AnswerMask : tpl.PromptMask;
        //Target
        if (FlashcardElementHelper.Has(mask, FlashcardElement.Target))
            AppendIf("Target", isAnswerShown ? card.TargetReading : card.TargetMask);

        // POS and IPA never render on their own; they only prefix the Native line.
        bool isAddPOS = FlashcardElementHelper.Has(mask, FlashcardElement.POS); //詞性
        bool isAddIPA = FlashcardElementHelper.Has(mask, FlashcardElement.IPA); //音標

        //Native
        if (FlashcardElementHelper.Has(mask, FlashcardElement.Native))
        {
            //詞性(IPA音標)母語
            string posIpa = (isAddPOS && !string.IsNullOrEmpty(card.POS) ? $"({card.POS}) " : "")
                           + (isAddIPA && !string.IsNullOrEmpty(card.IPA) ? $" {card.IPA} " : "")
                           + card.Native;
            // With POS "n", IPA "/kæt/" and Native "cat", the line reads "(n)  /kæt/ cat".
            AppendIf("Native", posIpa);
        }



        //Example
        if (FlashcardElementHelper.Has(mask, FlashcardElement.Example))
            AppendIf("Example", card.Example);

        //Definition
        if (FlashcardElementHelper.Has(mask, FlashcardElement.Definition))
            AppendIf("Definition", card.Definition);
        //關聯圖片
        if (FlashcardElementHelper.Has(mask, FlashcardElement.Image)
            && !string.IsNullOrEmpty(card.ImagePath))
        {
            // The image path is HTML-encoded because it sits inside a single-quoted attribute.
            sb.Append($"<img src='{Encode(card.ImagePath)}' style='max-width:100%'/>");
        }

        sb.Append(@"</center></body></html>");
        return sb.ToString();

        // -----------------------------
        // 本地函式 (Local Function)
        // -----------------------------
        void AppendIf(string label, string content)
        {
            // Target uses s3, Native uses s2 and every other label uses s1. Empty content adds
            // nothing, and content is inserted as is, so markup in card fields is rendered.
            string sizeClass = "s1";
            switch (label)
            {
                case "Target":
                    sizeClass = "s3";
                    break;
                case "Native":
                    sizeClass = "s2";
                    break;
            }

            if (!string.IsNullOrEmpty(content))
                sb.Append($"<div class='{sizeClass}'>{content}</div>");
        }
    }

    // 兼容舊程式的判斷方法
    public static bool Has(FlashcardElement mask, FlashcardElement element)
        => mask.HasFlag(element);


    // 移除 HTML 只留純文字（給 TTS 用）
    private static readonly Regex TagRegex = new Regex("<[^>]+>", RegexOptions.Compiled);

    /// <summary>
    /// Null or empty input returns an empty string.
    /// </summary>
    public static string ToPlain(this string html)
    {
        if (string.IsNullOrEmpty(html)) return string.Empty;
        // Tags are removed before decoding, so an encoded &lt;b&gt; survives as the literal text
        // "<b>".
        var noTags = TagRegex.Replace(html, string.Empty);   // 去掉所有 <...>
        return WebUtility.HtmlDecode(noTags).Trim();         // 解碼 &nbsp; &amp; 等
    }

    // 簡單 Encode（若你把整段片語當純文字放進 <div>，可改用這個）
    public static string Encode(this string text) => WebUtility.HtmlEncode(text ?? string.Empty);

    // 粗略判斷是不是 HTML（夠用就好）
    public static bool LooksLikeHtml(string s)
        => !string.IsNullOrWhiteSpace(s) && s.IndexOf('<') >= 0 && s.IndexOf('>') > s.IndexOf('<');

}
