/*
 * Shows a popup whose XAML bindings read from the flashcard view model passed to its constructor.
 */
using CommunityToolkit.Maui.Views;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class FlashcardSettingPopup : Popup
{
    private readonly FlashcardViewModel _vm;

    public FlashcardSettingPopup(FlashcardViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }
}
