/*
 * Builds a six-week, 42-cell SRS calendar grid for CurrentMonth. The grid starts on the Sunday on
 * or before the first day of the month. BuildCalendarAsync fetches per-day review info, either for
 * a learning book or for a source root, and merges it into the cells. The navigation commands only
 * change CurrentMonth, and its change handler rebuilds using the UID and mode stored by the last
 * build. A build counter makes sure only the newest build fills Days.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Application.Services;
using Zalrator.Contracts.Shared;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Api;
using RenraVel.Services.Sync;
using Microsoft.Maui.Graphics;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.ViewModels;
public partial class SrsCalendardViewModel : ObservableObject
{
    [ObservableProperty]
    private DateTime currentMonth = new(DateTime.Today.Year, DateTime.Today.Month, 1);

    public ObservableCollection<SrsCalendarDayVm> Days { get; }
        = new();

    private readonly ISrsCalendarService _srsCalendarService;
    private string _currentUid;
    private bool _fromBook;
    private int _buildVersion;

    public SrsCalendardViewModel(ISrsCalendarService srsCalendarService)
    {
        _srsCalendarService = srsCalendarService;
    }

    [RelayCommand]
    public void PrevYear()
    {
        CurrentMonth = CurrentMonth.AddYears(-1);
    }

    [RelayCommand]
    public void PrevMonth()
    {
        CurrentMonth = CurrentMonth.AddMonths(-1);
    }

    [RelayCommand]
    public void GoToday()
    {
        CurrentMonth = new(DateTime.Today.Year, DateTime.Today.Month, 1);
    }

    [RelayCommand]
    public void NextMonth()
    {
        CurrentMonth = CurrentMonth.AddMonths(1);
    }

    [RelayCommand]
    public void NextYear()
    {
        CurrentMonth = CurrentMonth.AddYears(1);
    }
    partial void OnCurrentMonthChanged(DateTime value)
    {
        // The rebuild runs without being awaited; the version check inside it keeps an older,
        // slower build from writing into the grid.
        BuildCalendarAsync(_currentUid, _fromBook);
    }
    public async Task BuildCalendarAsync(string currentUid, bool fromBook)
    {
        // The counter is bumped before any await, so after the fetch a build can tell whether a
        // later one has started.
        var version = ++_buildVersion;
        Days.Clear();
        _currentUid = currentUid;
        _fromBook = fromBook;
        var year = CurrentMonth.Year;
        var month = CurrentMonth.Month;

        var firstDay = new DateTime(year, month, 1);
        // DayOfWeek counts Sunday as 0, so if the 1st is a Wednesday (3), startDate is three days
        // earlier, the preceding Sunday.
        int tmp = (int)firstDay.DayOfWeek;
        var startDate = firstDay.AddDays(-tmp);

        List<SrsCalendarDayInfo> infos = null;
        // An empty UID skips the fetch, and every cell is then added as a plain date.
        if (currentUid != "")
        {
            if (fromBook)
                infos = await _srsCalendarService.GetByLearningBookAsync(UserSession.Instance.UserId, currentUid, startDate, startDate.AddDays(42), CancellationToken.None);
            else
                infos = await _srsCalendarService.GetMonthBySourceRootAsync(UserSession.Instance.UserId, currentUid, startDate, startDate.AddDays(42), CancellationToken.None);
        }
        // A newer rebuild has started while this one was waiting, so it owns the grid.
        if (version != _buildVersion)
            return;
        // Cursor into infos that advances only when an entry is consumed by a matching cell.
        // Entries must therefore come in ascending date order within the grid to be shown.
        int i = 0;
        for (int d = 0; d < 42; d++)
        {
            var info = GetInfo(infos, i);
            var current = startDate.AddDays(d);
            // Only month and day are compared; within a 42-day span each month/day pair occurs
            // once.
            if (currentUid == "" || info == null || current.Month != info.Date.Month || current.Day != info.Date.Day)
            {
                Days.Add(new()
                {
                    Date = current,
                    IsCurrentMonth = current.Month == CurrentMonth.Month
                });
                continue;
            }
            var lastReviewedText = "";
            var dueText = "";
            // Book mode uses one entry per day, formatted "(total)target;native;audio", e.g.
            // DueTotal 5 with counts 2, 2, 1 gives "(5)2;2;1".
            if (fromBook)
            {
                if (info.LastReviewTotal > 0)
                    lastReviewedText = $"({info.LastReviewTotal}){info.LastTargetCount};{info.LastNativeCount};{info.LastAudioCount}";
                if (info.DueTotal > 0)
                    dueText = $"({info.DueTotal}){info.DueTargetCount};{info.DueNativeCount};{info.DueAudioCount}";
                Days.Add(new()
                {
                    Date = current,
                    IsCurrentMonth = current.Month == CurrentMonth.Month,
                    TotalText = fromBook ? info.TotalText : "",
                    LastReviewedText = lastReviewedText,
                    DueText = dueText
                });
                i++;
                continue;
            }
            int lastReviewedCount = 0;
            int dueCount = 0;

            // Source-root mode can have several entries for the same day; each one appends its
            // grade icons to that day's text.
            while (current.Month == info.Date.Month && current.Day == info.Date.Day) // 날짜가 같으면
            {
                // These counts only decide whether the "Review :" and "Due :" labels are prefixed.
                lastReviewedCount += info.LastReviewTotal > 0 ? 1 : 0;
                dueCount += info.DueTotal > 0 ? 1 : 0;

                lastReviewedText += (info.LastTargetCount > 0 ? "T:" + GetGradeIcon(info.LastTargetGrade) + " " : "")
                                  + (info.LastNativeCount > 0 ? "N:" + GetGradeIcon(info.LastNativeGrade) + " " : "")
                                  + (info.LastAudioCount > 0 ? "A:" + GetGradeIcon(info.LastAudioGrade) + " " : "");

                dueText += (info.DueTargetCount > 0 ? "T:" + GetGradeIcon(info.DueTargetGrade) + " " : "")
                                  + (info.DueNativeCount > 0 ? "N:" + GetGradeIcon(info.DueNativeGrade) + " " : "")
                                  + (info.DueAudioCount > 0 ? "A:" + GetGradeIcon(info.DueAudioGrade) + " " : "");
                i++;
                info = GetInfo(infos, i);
                // Running out of entries ends the loop, and info becomes null.
                if (info == null)
                    break;
            }
            lastReviewedText = (lastReviewedCount > 0 ? "Review :" : "") + lastReviewedText;
            dueText = (dueCount > 0 ? "Due :" : "") + dueText;
            Days.Add(new()
            {
                Date = current,
                IsCurrentMonth = current.Month == CurrentMonth.Month,
                TotalText = fromBook ? info.TotalText : "",
                LastReviewedText = lastReviewedText,
                DueText = dueText
            });
        }
    }
    /// <summary>
    /// Returns null for a missing list or an out-of-range index, so the grid loop treats an
    /// exhausted list as "no match".
    /// </summary>
    private SrsCalendarDayInfo GetInfo(List<SrsCalendarDayInfo> infos, int index)
    {
        if (infos == null)
            return null;
        if (index < 0 || index >= infos.Count)
            return null;
        return infos[index];
    }
    private string GetGradeIcon(FsrsGrade? grade)
    {
        if (grade == null || grade == FsrsGrade.None)
            return "—";

        // 4단계만 사용한다고 가정 (Again / Hard / Good / Easy)
        string[] icons =
        {
            "😰",   // Again
            "😔",   // Hard
            "😊",   // Good
            "🥰"    // Easy
        };

        // Grade value 1 maps to the first icon through 4 to the last.
        return icons[(int)grade - 1] ?? "—";
    }


}
