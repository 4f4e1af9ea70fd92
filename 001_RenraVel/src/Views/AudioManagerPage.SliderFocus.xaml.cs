using CommunityToolkit.Mvvm.Input;
using RenraVel.ViewModels;
using Microsoft.Maui.Graphics;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    public AudioManagerPage()
    {
        InitializeComponent();
        
        #if WINDOWS
        ProgressSlider.Focused += (s, e) =>
        {
            ProgressSlider.StyleId = "no-interact";
            ProgressSlider.Value = ProgressSlider.Value + 0.0001;
#pragma warning disable CS0618 // Type or member is obsolete
            ProgressSlider.HandlerChanged += (sender, e) => {
                if (ProgressSlider.Handler?.PlatformView is Microsoft.Maui.Platform.MauiSlider nativeSlider)
                {
        if (ProgressSlider.StyleId != "no-interact")
        {
            nativeSlider.AllowFocusOnInteraction = false;
        }
        else
        {
                    nativeSlider.AllowFocusOnInteraction = true;
        }
                }
            };
#pragma warning restore CS0618 // Type or member is obsolete
        };

        ProgressSlider.PointerEntered += (s, e) =>
        {
            // Turn on the ability to interact with slider
            ProgressSlider.StyleId = "allow-interact";
            ProgressSlider.InvalidateMeasure();
#pragma warning disable CS0618 // Type or member is obsolete
            ProgressSlider.HandlerChanged += (sender, e) => {
                if (ProgressSlider.Handler?.PlatformView is Microsoft.Maui.Platform.MauiSlider nativeSlider)
                {
        if (ProgressSlider.StyleId != "no-interact")
        {
            nativeSlider.AllowFocusOnInteraction = true; // Toggle
        }
        else
        {
                    nativeSlider.AllowFocusOnInteraction = false; // Toggle
        }
                }
            };
#pragma warning restore CS0618 // Type or member is obsolete
        };
        
        // Turn off the ability to interact with slider
        ProgressSlider.PointerExited += (s, e) =>
        {
            ProgressSlider.StyleId = "no-interact";
            ProgressSlider.InvalidateMeasure();
#pragma warning disable CS0618 // Type or member is obsolete
            ProgressSlider.HandlerChanged += (sender, e) => {
                if (ProgressSlider.Handler?.PlatformView is Microsoft.Maui.Platform.MauiSlider nativeSlider)
                {
        if (ProgressSlider.StyleId != "no-interact")
        {
            nativeSlider.AllowFocusOnInteraction = true; // Toggle
        }
        else
        {
                    nativeSlider.AllowFocusOnInteraction = false; // Toggle
        }
                }
            };
#pragma warning restore CS0618 // Type or member is obsolete
        };
        #endif
    }
}
