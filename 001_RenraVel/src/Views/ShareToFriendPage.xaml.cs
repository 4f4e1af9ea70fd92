/*
 * Receives a target user ID and display value as navigation query parameters, holds an injected
 * view model as its binding context, and hands both values to that view model whenever the page
 * appears.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

[QueryProperty(nameof(TargetUserId), "TargetUserId")]
[QueryProperty(nameof(TargetDisplay), "TargetDisplay")]
public partial class ShareToFriendPage : ContentPage
{
    public string? TargetUserId { get; set; }
    public string? TargetDisplay { get; set; }

    public ShareToFriendPage(ShareToFriendViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    /// <summary>
    /// Runs on every appearance, so InitializeAsync is called again each time the user returns to
    /// this page.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // If the binding context has been replaced by another object, initialization is skipped.
        if (BindingContext is ShareToFriendViewModel vm)
        {
            await vm.InitializeAsync(TargetUserId, TargetDisplay);
        }
    }
}
