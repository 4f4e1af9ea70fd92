using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Maui.Graphics;
using System;

namespace RenraVel.ViewModels;

public partial class SrsCalendarDayVm : ObservableObject
{
    [ObservableProperty]
    private DateTime date;
    [ObservableProperty]
    private bool isCurrentMonth;
    [ObservableProperty]
    private string totalText;
    [ObservableProperty]
    private string lastReviewedText;
    [ObservableProperty]
    private string dueText;
    public bool IsWeekend =>
        Date.DayOfWeek == DayOfWeek.Saturday || Date.DayOfWeek == DayOfWeek.Sunday;

    /// <summary>
    /// Compares date parts only, so any time of day on today's date counts as today.
    /// </summary>
    public bool IsToday =>
        Date.Date == DateTime.Today;

    public Color DayTextColor =>
        IsToday ? Colors.Red : GetTextColor();

    /// <summary>
    /// Days outside the shown month are dimmed to 30% opacity.
    /// </summary>
    public double Opacity =>
        IsCurrentMonth ? 1.0 : 0.3;

    // ✅ 기본 배경색
    public Color BackgroundColor =>
        IsWeekend ? Color.FromRgba("#343a40") : GetBGColor();

     
    /// <summary>
    /// Uses the app's "TextColor" resource when it exists and is a Color, otherwise white.
    /// </summary>
    private Color GetTextColor()
    {
        if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("TextColor", out var color) == true
            && color is Color c)
            return c;

        return Colors.White; // 못 찾으면 fallback
    }

    private Color GetBGColor()
    {
        if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("PageBackgroundColor", out var color) == true
            && color is Color c)
            return c;

        return Colors.White; // 못 찾으면 fallback
    }

}
