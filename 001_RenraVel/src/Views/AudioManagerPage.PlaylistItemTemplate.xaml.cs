/*
 * Builds the playlist row template: a note glyph beside the playlist name, whose label turns
 * yellow with black text while the bound playlist view model reports IsSelected.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// View for managing playlists.
/// </summary>
public partial class AudioManagerPage : ContentPage
{
    private static DataTemplate CreatePlaylistItemTemplate()
    {
        // The factory runs for each row that gets created, so every row gets its own labels and
        // trigger.
        return new DataTemplate(() =>
        {
            var nameLabel = new Label
            {
                Padding = new Thickness(20, 0, 0, 0),
                FontSize = 20
            };
            nameLabel.SetBinding(Label.TextProperty, static (PlaylistViewModel vm) => vm.Name);

            // The two setters apply only while IsSelected is true, and revert when it becomes
            // false, so no code has to reset the colors.
            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = Binding.Create(static (PlaylistViewModel vm) => vm.IsSelected),
                Value = true
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = Colors.Yellow
            });
            selectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Colors.Black
            });
            nameLabel.Triggers.Add(selectedTrigger);

            return new HorizontalStackLayout
            {
                Children =
                {
                    new Label { Text = "♬" },
                    nameLabel
                }
            };
        });
    }
}
