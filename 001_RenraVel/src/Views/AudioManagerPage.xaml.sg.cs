/*
 * Builds the row layout for each audio file in a list, in code. Each row is a two-column grid: the
 * stretching left column shows the file name, and the auto-sized right column holds three icon
 * buttons. While the item is selected, the name label takes a themed background and black text.
 * Every button runs a command from the enclosing AudioManagerViewModel and passes the row's item
 * as its parameter.
 */
using RenraVel.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.Graphics;

namespace RenraVel.Views;

public partial class AudioManagerPage : ContentPage
{
    private sealed partial class AudioFileItemTemplate
    {
        internal object LoadDataTemplate()
        {
            var root = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(GridLength.Auto)
                }
            };

            var nameLabel = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                FontSize = 18d,
                Padding = new Thickness(10)
            };
            nameLabel.SetBinding(Label.TextProperty, new Binding(nameof(AudioFileItemViewModel.Name)));

            // The setters apply only while the bound IsSelected matches Value. When it stops
            // matching, the label falls back to its normal colors.
            var selectedTrigger = new DataTrigger(typeof(Label))
            {
                Binding = new Binding(nameof(AudioFileItemViewModel.IsSelected)),
                Value = "True"
            };
            selectedTrigger.Setters.Add(new Setter
            {
                Property = VisualElement.BackgroundColorProperty,
                Value = new DynamicResource("LabelBackgroundColor")
            });
            selectedTrigger.Setters.Add(new Setter
            {
                Property = Label.TextColorProperty,
                Value = Colors.Black
            });
            nameLabel.Triggers.Add(selectedTrigger);
            root.Children.Add(nameLabel);

            var buttons = new HorizontalStackLayout
            {
                HorizontalOptions = LayoutOptions.EndAndExpand,
                Spacing = 10d
            };
            // The label has no column set, so it stays in column 0.
            Grid.SetColumn(buttons, 1);

            buttons.Children.Add(CreateCommandButton("🗑", "DeleteAudioCommand"));
            buttons.Children.Add(CreateCommandButton("✏\uFE0F", "RenameAudioCommand"));
            buttons.Children.Add(CreateCommandButton("⬇\uFE0F", "DownloadAudioCommand"));

            root.Children.Add(buttons);
            return root;
        }

        private static Button CreateCommandButton(string text, string commandPath)
        {
            var button = new Button { Text = text };
            // The row's binding context is the item, so the command path is resolved on the
            // nearest ancestor whose context is an AudioManagerViewModel.
            button.SetBinding(Button.CommandProperty, new Binding(
                commandPath,
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(AudioManagerViewModel))));
            // The path "." passes the whole row item.
            button.SetBinding(Button.CommandParameterProperty, new Binding("."));
            return button;
        }
    }
}
