/*
 * Displays a XAML-defined page whose bindings resolve against the SaveAudioViewModel passed to its
 * constructor.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

public partial class SaveAudioPage : ContentPage
{
    public SaveAudioPage(SaveAudioViewModel vm)
    {
        InitializeComponent();
        // Child elements inherit this binding context unless they set their own.
        BindingContext = vm;
    }
}
