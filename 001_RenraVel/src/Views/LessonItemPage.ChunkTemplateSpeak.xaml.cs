/*
 * Builds, in code rather than XAML, the item template LessonItemPage uses to show each lesson
 * chunk as a vertical stack of views bound to the chunk's view-model properties.
 */
using System.Runtime.CompilerServices;
using RenraVel.ViewModels;
using RenraVel.ViewModels.PickPairs;
using RenraVel.Models;
using RenraVel.Resources;
using RenraVel.Utils;
using RenraVel.Services;
using CommunityToolkit.Mvvm.Input;
using Plugin.Maui.Audio;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Controls.Shapes;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Contracts;
using Zalrator.Domain;
using Zalrator.Application;
using Microsoft.Maui.Storage;
using Zalrator.Data;
using Microsoft.Maui.Graphics;

namespace RenraVel.Views
{
    [QueryProperty(nameof(CurrentLesson), nameof(CurrentLesson))]
    public partial class LessonItemPage : ContentPage
    {
        // Item template for a lesson chunk (ChunkItemVM).
        private static DataTemplate CreateChunkItemTemplate()
        {
            // The factory lambda runs once for each realized item, so every item gets its own
            // controls, and the bindings resolve against that item's BindingContext.
            return new DataTemplate(() =>
            {
                var nativeLabel = new Label();
                nativeLabel.SetBinding(Label.TextProperty, nameof(ChunkItemVM.Native));
                // The native-language line appears only while ShowNative is true.
                nativeLabel.SetBinding(VisualElement.IsVisibleProperty, nameof(ChunkItemVM.ShowNative));

                var textLabel = new Label();
                textLabel.SetBinding(Label.TextProperty, nameof(ChunkItemVM.Text));

                var playingIndicator = new ActivityIndicator();
                // The spinner runs while IsPlaying is true.
                playingIndicator.SetBinding(ActivityIndicator.IsRunningProperty, nameof(ChunkItemVM.IsPlaying));

                var speakButton = new Button();
                speakButton.SetBinding(Button.CommandProperty, nameof(ChunkItemVM.SpeakCommand));
                // The chunk's own Text becomes the command parameter, so SpeakCommand receives the
                // text to speak.
                speakButton.SetBinding(Button.CommandParameterProperty, nameof(ChunkItemVM.Text));

                // A height of 1 turns the BoxView into a thin divider line.
                var splitter = new BoxView { HeightRequest = 1 };
                splitter.SetBinding(VisualElement.IsVisibleProperty, nameof(ChunkItemVM.HasSplitter));

                // The order of the Children.Add calls sets the top-to-bottom order of the views.
                var layout = new VerticalStackLayout();
                layout.Children.Add(nativeLabel);
                layout.Children.Add(textLabel);
                layout.Children.Add(playingIndicator);
                layout.Children.Add(speakButton);
                layout.Children.Add(splitter);
                return layout;
            });
        }
    }
}
