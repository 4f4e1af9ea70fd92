/*
 * Binds the page to a flashcard view model so that each card change re-renders HTML into the web
 * view and a settings request opens a popup, and it cancels the view model when the page
 * disappears.
 */
using CommunityToolkit.Maui.Extensions;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.ViewModels;
using System;

namespace RenraVel.Views;

public partial class FlashcardPage : ContentPage
{
    private FlashcardViewModel _vm;

    public FlashcardPage(FlashcardViewModel vm)
    {
        InitializeComponent();
        _vm = vm; 
        BindingContext = vm;
        // Not awaited, so loading continues while the constructor goes on to attach the event
        // handlers.
        vm.LoadItemsAsync();
        vm.HtmlChanged += OnHtmlChanged;
        vm.RequestShowFlashcardSettingPopup += async (_, __) =>
        {
            await this.ShowPopupAsync(new FlashcardSettingPopup(vm));
        };
    }

    private void OnHtmlChanged(object? sender, FlashcardDto? dto)
    {
        var vm = BindingContext as FlashcardViewModel;
        // A null card leaves this empty, which clears the web view.
        var html = "";
        if (dto != null)
        {
            // The answer-shown flag is read when the event fires, so the same card renders with
            // the view model's current state.
            html = HtmlHelper.GenerateHtml(dto, vm.Template, vm.IsAnswerShown);
        }

        webView.Source = new HtmlWebViewSource { Html = html };
    }

    private void ToggleSettingPanel_Clicked(object sender, EventArgs e)
    {
        LefPanel.IsVisible = !LefPanel.IsVisible;
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Stops the view model's work once the page leaves the screen.
        _vm.Cancel();
        
    }

    public void Cancel()
    {
        _vm.Cancel();
    }
}
