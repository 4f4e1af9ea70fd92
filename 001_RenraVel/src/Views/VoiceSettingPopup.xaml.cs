/*
 * A popup whose XAML bindings read from the lesson item view model passed in.
 */
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Graphics;
using RenraVel.ViewModels;

namespace RenraVel.Views; 

public partial class VoiceSettingPopup : Popup
{
    public VoiceSettingPopup(LessonItemViewModel vm)
    {
        InitializeComponent();
        
        // Setting this after InitializeComponent points the XAML bindings at vm.
        BindingContext = vm;
    }
    
}
