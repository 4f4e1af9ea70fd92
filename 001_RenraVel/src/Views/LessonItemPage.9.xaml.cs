/*
 * Builds the item template for a list of chunk items as a two-row grid: the top row holds a
 * native-language label and the bottom row a flex layout with the tappable target text and a "/"
 * splitter. Each label binds to properties of the item's ChunkItemVM, and some properties also
 * bind to the binding context of an enclosing ContentPage or CollectionView. FindResource supplies
 * the converter that the visibility binding needs.
 */
using RenraVel.Models;
using RenraVel.ViewModels;
using Microsoft.Maui.Controls.Internals;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
    internal DataTemplate CreateChunkItemTemplate() => new DataTemplate(() =>
    {
        var grid = new Grid
        {
            RowDefinitions = { new RowDefinition(GridLength.Auto), new RowDefinition(GridLength.Auto) },
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };

        var nativeLabel = new Label
        {
            FontSize = 16,
            LineBreakMode = LineBreakMode.WordWrap,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetRow(nativeLabel, 0);
        nativeLabel.SetBinding(Label.TextProperty, nameof(ChunkItemVM.Native));
        nativeLabel.SetBinding(VisualElement.OpacityProperty, nameof(ChunkItemVM.ShowNative));
        // Visibility depends on the page's ShowNativeChunk passed through the converter found
        // under "BoolAndConverter". If that key is in neither resource dictionary, the converter
        // is null.
        nativeLabel.SetBinding(VisualElement.IsVisibleProperty, new MultiBinding
        {
            Converter = FindResource<IMultiValueConverter>("BoolAndConverter"),
            Bindings =
            {
                new Binding("BindingContext.ShowNativeChunk",
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(ContentPage)))
            }
        });
        grid.Children.Add(nativeLabel);

        var flex = new FlexLayout { HorizontalOptions = LayoutOptions.Start };
        Grid.SetRow(flex, 1);

        var textLabel = new Label
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            FontSize = 22,
            Padding = new Thickness(3),
            LineBreakMode = LineBreakMode.WordWrap
        };
        textLabel.SetBinding(Label.TextProperty, nameof(ChunkItemVM.Text));
        textLabel.SetDynamicResource(Label.TextColorProperty, "AccentTextColor");
        // Opacity comes from the enclosing CollectionView's context, not the item, so one
        // ShowTarget value applies to every chunk at once.
        textLabel.SetBinding(VisualElement.OpacityProperty, new Binding("BindingContext.ShowTarget",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CollectionView))));
        // While the item's IsPlaying matches "True", the trigger replaces the accent colour with
        // LabelTextColor and makes the text bold. When it no longer matches, the accent colour and
        // normal weight return.
        textLabel.Triggers.Add(new DataTrigger(typeof(Label))
        {
            Binding = new Binding(nameof(ChunkItemVM.IsPlaying)),
            Value = "True",
            Setters =
            {
                new Setter { Property = Label.TextColorProperty, Value = new DynamicResource("LabelTextColor") },
                new Setter { Property = Label.FontAttributesProperty, Value = FontAttributes.Bold }
            }
        });

        // A tap runs the item's SpeakCommand with that item's Text as its parameter.
        var tap = new TapGestureRecognizer();
        tap.SetBinding(TapGestureRecognizer.CommandProperty, nameof(ChunkItemVM.SpeakCommand));
        tap.SetBinding(TapGestureRecognizer.CommandParameterProperty, nameof(ChunkItemVM.Text));
        textLabel.GestureRecognizers.Add(tap);
        flex.Children.Add(textLabel);

        var splitter = new Label { Text = "/" };
        // Each item decides through HasSplitter whether a "/" follows its text.
        splitter.SetBinding(VisualElement.IsVisibleProperty, nameof(ChunkItemVM.HasSplitter));
        flex.Children.Add(splitter);

        grid.Children.Add(flex);
        return grid;
    });

    /// <summary>
    /// Looks in the page's Resources first, then in the application's. It returns null when the key
    /// is in neither or when the found value is not a T.
    /// </summary>
    private T? FindResource<T>(string key) where T : class =>
        Resources.TryGetValue(key, out var value)
        || (Application.Current?.Resources.TryGetValue(key, out value) ?? false)
            ? value as T
            : null;
}
