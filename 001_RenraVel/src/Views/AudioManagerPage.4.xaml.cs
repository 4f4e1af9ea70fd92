using RenraVel.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using CommunityToolkit.Maui.Core;

#if WINDOWS
using Windows.UI.Core;
#endif

namespace RenraVel.Views
{
    public partial class AudioManagerPage : ContentPage
    {
        private DataTemplate CreatePlaylistTreeTemplate()
        {
            return new DataTemplate(() =>
            {
                var root = new VerticalStackLayout();

                var header = new HorizontalStackLayout { Padding = new Thickness(10) };

                var icon = new Label { Text = "𝄡" };
                icon.SetDynamicResource(Label.TextColorProperty, "AccentColor");
                header.Children.Add(icon);

                var name = new Label();
                name.SetBinding(Label.TextProperty, nameof(PlaylistViewModel.Name));
                name.FontSize = 16;
                name.Margin = new Thickness(5);

                var selectedTrigger = new DataTrigger(typeof(Label))
                {
                    Binding = new Binding(nameof(PlaylistViewModel.IsSelected)),
                    Value = "True"
                };
                selectedTrigger.Setters.Add(new Setter { Property = VisualElement.BackgroundColorProperty, Value = Colors.LightBlue });
                selectedTrigger.Setters.Add(new Setter { Property = Label.TextColorProperty, Value = Colors.Black });
                name.Triggers.Add(selectedTrigger);
                header.Children.Add(name);

                root.Children.Add(header);

                var subPlaylists = new CollectionView();
                subPlaylists.SetBinding(ItemsView.ItemsSourceProperty, nameof(PlaylistViewModel.SubPlaylists));
                subPlaylists.SelectionMode = SelectionMode.Single;
                subPlaylists.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding(
                    nameof(AudioManagerViewModel.SelectedPlaylist),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AudioManagerViewModel))));
                subPlaylists.ItemTemplate = CreatePlaylistItemTemplate();
                root.Children.Add(subPlaylists);

                return root;
            });
        }
    }
}
