/*
 * Builds the audio manager page from its markup and wires the add-file button's clicks to a
 * handler during construction.
 */
using System.Runtime.CompilerServices;
using CommunityToolkit.Maui.Markup;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Storage;
using RenraVel.ViewModels;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Controls.Internals;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    public AudioManagerPage()
    {
        InitializeComponent();

        // Subscribed after InitializeComponent, because the named button field is only assigned
        // once the markup has loaded.
        AddFileButton.Clicked += OnAddFileClicked;
    }
}
