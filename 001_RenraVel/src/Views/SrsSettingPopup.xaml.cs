/*
 * Binds a popup to a learning-item view model, passes each slider change to a matching setter on
 * it, and closes the popup when the view model raises ShowMessageRequested.
 */
using CommunityToolkit.Maui.Views;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class SrsSettingPopup : Popup
{
    private LearningItemViewModel _vm;
    public SrsSettingPopup(LearningItemViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        vm.ShowMessageRequested += OnShowMessageRequested;
        // Unsubscribing on close stops the view model's event from calling back into a popup that
        // is already closed.
        Closed += (_, __) =>
        {
            _vm.ShowMessageRequested -= OnShowMessageRequested;
        };
    }

    private void OnSliderValueChanged(object sender, ValueChangedEventArgs args)
    {
        if (_vm == null) { return; }
        var newValue = args.NewValue;
        _vm.SetRequestRetention(newValue);
    }

    private void OnSDMMValueChanged(object sender, ValueChangedEventArgs args)
    {
        if (_vm == null) { return; }
        // The cast truncates toward zero, so a slider value of 4.7 is sent as 4.
        var newValue = (int)args.NewValue;
        _vm.SetSameDayMinMinutes(newValue);
    }

    private void OnMRCPRValueChanged(object sender, ValueChangedEventArgs args)
    {
        if (_vm == null) { return; }
        var newValue = (int)args.NewValue;
        _vm.SetMaxReviewCardsPerRound(newValue);
    }

    private void OnMNCPRValueChanged(object sender, ValueChangedEventArgs args)
    {
        if (_vm == null) { return; }
        var newValue = (int)args.NewValue;
        _vm.SetMaxNewCardsPerRound(newValue);
    }

    private async void OnShowMessageRequested(object sender, string message)
    {
            // The message text is ignored; any request closes the popup.
            await CloseAsync(); // Close the popup
    }
}
