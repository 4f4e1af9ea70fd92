/*
 * Maps the exact text shown on an icon-only toolbar item or button to its tooltip for the lesson
 * study screen. GetToolTip looks the text up in a fixed table and returns null when the text is
 * null or has no entry.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenraVel.Business;

namespace RenraVel.ViewModels;

/// <summary>
/// Tooltips of the lesson study screen: what each icon-only toolbar item and button does.
/// </summary>
public partial class TooltipViewModel : ObservableObject, IToolTipProperties
{
    private readonly Dictionary<string, string> _tips = new(StringComparer.Ordinal)
    {
        ["📚"] = "選擇課程",
        ["⬆"] = "上一課",
        ["⬇"] = "下一課",
        ["🔊"] = "說說看 / 播放",
        ["▶\uFE0E"] = "播放錄音",
        ["🎙\uFE0F"] = "錄音",
        ["🔴"] = "錄音中",
        ["⏹\uFE0F"] = "停止",
        ["找生字/片語"] = "AI 找這一課的生字與片語",
        ["⚙\uFE0F"] = "語音設定",
        ["▴"] = "收起設定",
        ["✗"] = "清除文字",
        ["▶️"] = "播放整課",
        ["⏸️"] = "暫停",
        ["💾"] = "儲存音檔",
    };

    /// <summary>
    /// Returns null rather than throwing for null or unknown text, so any caller can ask about
    /// every item.
    /// </summary>
    public string? GetToolTip(string? shownText)
        => shownText != null && _tips.TryGetValue(shownText, out var tip) ? tip : null;
}
