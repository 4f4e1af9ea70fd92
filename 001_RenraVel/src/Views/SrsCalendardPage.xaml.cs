/*
 * Takes a UID from navigation query keys, notes whether it came from the learning-book key, and
 * has the view model build the calendar from it; the stored UID and flag are reused for a rebuild
 * each time the page appears.
 */
using Microsoft.Maui.Controls;
using RenraVel.ViewModels;
using System.Collections.Generic;

namespace RenraVel.Views;

public partial class SrsCalendardPage : ContentPage, IQueryAttributable
{
    private readonly SrsCalendardViewModel _vm;
    private string? _currentUid;

    // ★ 1. 判斷標籤是否來自學習簿
    private bool _fromBook = false;

    public SrsCalendardPage(SrsCalendardViewModel vm)
    {
        InitializeComponent();

        BindingContext = vm;
        _vm = vm;
    }

    public async void ApplyQueryAttributes(IDictionary<string, object> query)
    {
        // Reset so a book flag from an earlier navigation does not carry over.
        _fromBook = false;

        // SourceRootId wins when both keys are present.
        if (query.TryGetValue("SourceRootId", out var raw))
        {
            _currentUid = raw?.ToString();
        }
        else if (query.TryGetValue("LearningBookUid", out var raw2))
        {
            _currentUid = raw2?.ToString();
            _fromBook = true;   // ★ 來自學習簿
        }
        else
        {
            // With neither key, nothing is rebuilt; the earlier UID stays but the flag is already
            // false.
            return;
        }

        // ★ 傳入來源旗標
        await _vm.BuildCalendarAsync(_currentUid, _fromBook);
    }

    protected override void OnAppearing()
    {
        // The rebuild is not awaited, and the UID may still be null if no query has arrived.
        base.OnAppearing();

        // 若 ApplyQueryAttributes 已帶入 UID，直接刷新
        _ = _vm.BuildCalendarAsync(_currentUid, _fromBook);
    }
}
