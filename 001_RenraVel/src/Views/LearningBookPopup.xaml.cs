/*
 * Shows learning books and closes itself when the view model raises a message request from a book
 * wrapper. Before closing, it makes that book's uid current in both the view model and
 * AppSettings. The Closed handler sets a flag and unsubscribes, so requests that arrive after
 * closing are ignored.
 */
using CommunityToolkit.Maui.Views;
using RenraVel.Helpers;
using RenraVel.ViewModels;
using Zalrator.Domain.Entities;
using System.Windows.Input;

namespace RenraVel.Views;

public partial class LearningBookPopup : Popup
{
    /// <summary>
    /// Set while a close request is being handled, so a second request arriving meanwhile is
    /// dropped.
    /// </summary>
    private bool _isClosing;
    private bool _isClosed;
    private readonly LearningBookViewModel _vm;
    public ICommand OpenBookCommand { get; }

    public LearningBookPopup(LearningBookViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        CanBeDismissedByTappingOutsideOfPopup = true;
        vm.ShowMessageRequested += OnShowMessageRequested;

        // Unsubscribing here stops the view model from calling back into this closed popup.
        Closed += (_, __) =>
        {
            _isClosed = true;
            _vm.ShowMessageRequested -= OnShowMessageRequested;
        };
    }

    private async void OnShowMessageRequested(object? sender, string message)
    {
        if (_isClosed)
            return;

        if (_isClosing)
            return;

        _isClosing = true;

        // The message text is not used; only a LearningBookWrapper sender selects a book.
        if (sender is not LearningBookWrapper lbw)
            return;

        var newUid = lbw.Book.LBUid;

        // 1️⃣ 更新 ViewModel（Popup 內）
        _vm.CurrentLBUid = newUid;

        // 2️⃣ 更新 AppSettings（真 Current）
        AppSettings.CurrentLearningBookUid = newUid;

        // 3️⃣ 關掉 Popup
        try
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Checked again because the popup may have closed after the first check.
                if (_isClosed)
                       return;

                await CloseAsync();                
            });
        }
        catch
        {
            // 視窗可能已被關閉或 handler 已被清除，忽略
        }
        finally
        {
            _isClosing = false;
        }
    }

    private void OnEntryCompleted(object? sender, EventArgs e)
    {
        if (sender is Entry entry
            && entry.BindingContext is LearningBookWrapper wrapper
            && BindingContext is LearningBookViewModel vm)
        {
        }
    }

    private void OnEntryUnfocused(object? sender, FocusEventArgs e)
    {
        if (sender is Entry entry
            && entry.BindingContext is LearningBookWrapper wrapper
            && BindingContext is LearningBookViewModel vm)
        {
        }
    }

    private void OnCloseClicked(object? sender, EventArgs e)
    {        
        // The close task is discarded and not awaited.
        _ = CloseAsync();
    }
}
