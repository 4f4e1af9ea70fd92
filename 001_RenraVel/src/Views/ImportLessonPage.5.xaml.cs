/*
 * Builds part of the lesson import page: a small document item type, a word property, and a
 * template that lays out one speaker row with a name label and two voice pickers.
 */
using RenraVel.ViewModels;
using Zalrator.Contracts;
using Microsoft.Maui.Graphics;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Holds a document identifier and name; the null! initializers leave both null until they are
    /// assigned.
    /// </summary>
    private sealed class SourceDocumentItem
    {
        public string DocId { get; set; } = null!;
        public string Name { get; set; } = null!;
    }

    public string Word { get; set; }

    /// <summary>
    /// Each time the template is applied, the lambda builds a fresh row whose bindings resolve
    /// against that row's item.
    /// </summary>
    private static DataTemplate CreateSpeakerVoiceTemplate() => new DataTemplate(() =>
    {
        var nameLabel = new Label { VerticalOptions = LayoutOptions.Center };
        nameLabel.SetBinding(Label.TextProperty, nameof(SpeakerVoiceOption.DisplayName));

        var targetVoicePicker = new Picker();
        targetVoicePicker.SetBinding(Picker.ItemsSourceProperty, nameof(SpeakerVoiceOption.TargetVoices));
        // TwoWay writes the user's picker choice back into the item.
        targetVoicePicker.SetBinding(Picker.SelectedItemProperty, nameof(SpeakerVoiceOption.SelectedTargetVoice), BindingMode.TwoWay);

        var nativeVoicePicker = new Picker();
        nativeVoicePicker.SetBinding(Picker.ItemsSourceProperty, nameof(SpeakerVoiceOption.NativeVoices));
        nativeVoicePicker.SetBinding(Picker.SelectedItemProperty, nameof(SpeakerVoiceOption.SelectedNativeVoice), BindingMode.TwoWay);

        return new HorizontalStackLayout
        {
            Spacing = 8,
            Children = { nameLabel, targetVoicePicker, nativeVoicePicker }
        };
    });
}
