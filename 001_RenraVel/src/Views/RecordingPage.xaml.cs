/*
 * Shows recording items by loading them into the given view model, then binding the page to it.
 */
using RenraVel.ViewModels;
using RenraVel.Models;

namespace RenraVel.Views;

public partial class RecordingPage : ContentPage
{
    public RecordingPage(RecordingViewModel viewModel, List<RecordingItem> items)
    {
        InitializeComponent();

        // Items are loaded before the binding is set, so bindings first read the filled view
        // model.
        viewModel.LoadItems(items);
        BindingContext = viewModel;
    }
}
