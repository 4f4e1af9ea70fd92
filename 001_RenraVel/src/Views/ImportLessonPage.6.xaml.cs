/*
 * Builds in code the row template for the lesson's word list on the import page. Each row is a
 * grid with a speak button, the target and native words, a strip of word details, a second line
 * with an example sentence, and a context menu. Text and commands bind to the row's word item. The
 * example speak button reaches the ImportLessonViewModel through an ancestor lookup, and the menu
 * commands are found on the page's binding context, with the row's item passed as the command
 * parameter.
 */
using APES.MAUI;
using RenraVel.ViewModels;
using System.Collections.ObjectModel;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// The factory lambda runs once for each row that is created, so every row gets its own grid,
    /// labels and menu rather than sharing controls.
    /// </summary>
    private DataTemplate CreateWordRowTemplate()
    {
        return new DataTemplate(() =>
        {
            // Row elements live inside the template, so the page's own binding context is reached
            // through the page itself; the menu commands bind against it rather than against
            // the row item.
            var pageRoot = PageRoot;

            // The columns are sized to content for the speak button, 100 units each for target and
            // native text, a star column that takes the remaining width for details, and 50 units
            // for the menu; the content here fills rows 0 and 1.
            var wordRowRoot = new Grid
            {
                StyleId = "WordRowRoot",
                ColumnDefinitions =
                {
                    new ColumnDefinition(GridLength.Auto),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(new GridLength(100)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(50))
                },
                RowDefinitions =
                {
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto),
                    new RowDefinition(GridLength.Auto)
                },
                RowSpacing = 0,
                Margin = new Thickness(0, 0),
                HorizontalOptions = LayoutOptions.FillAndExpand
            };

            // This label is never shown but keeps the item's ItemUid bound in the row; with no
            // column or row set, it sits at column 0, row 0.
            var itemUidLabel = new Label { IsVisible = false };
            itemUidLabel.SetBinding(Label.TextProperty, new Binding("ItemUid"));
            wordRowRoot.Children.Add(itemUidLabel);

            var speakButton = new Button
            {
                Text = "📢",
                Padding = new Thickness(2),
                BackgroundColor = Colors.Transparent,
                BorderColor = Colors.Transparent
            };
            Grid.SetColumn(speakButton, 0);
            // This binding names no source, so SpeakCommand is resolved on the row item itself.
            speakButton.SetBinding(Button.CommandProperty, new Binding("SpeakCommand"));
            wordRowRoot.Children.Add(speakButton);

            var targetLabel = new Label
            {
                FontSize = 16,
                FontAttributes = FontAttributes.Italic,
                Margin = new Thickness(0, 0, 0, 0)
            };
            targetLabel.SetBinding(Label.TextProperty, new Binding("Target"));
            Grid.SetColumn(targetLabel, 1);
            // Pointing at the target word shows the item's Sentence as a tooltip where the
            // platform supports tooltips.
            targetLabel.SetBinding(ToolTipProperties.TextProperty, new Binding("Sentence"));
            // A dynamic resource makes the color follow later replacement of the EditorTextColor
            // resource, for example on a theme change.
            targetLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            wordRowRoot.Children.Add(targetLabel);

            var nativeLabel = new Label { FontSize = 16 };
            nativeLabel.SetBinding(Label.TextProperty, new Binding("Native"));
            Grid.SetColumn(nativeLabel, 2);
            Grid.SetRow(nativeLabel, 0);
            nativeLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            wordRowRoot.Children.Add(nativeLabel);

            var detailStack = new HorizontalStackLayout
            {
                Margin = new Thickness(0, 0),
                MinimumWidthRequest = 120,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            Grid.SetColumn(detailStack, 3);
            Grid.SetRow(detailStack, 0);

            var partOfSpeechLabel = new Label { Padding = new Thickness(3) };
            partOfSpeechLabel.SetBinding(Label.TextProperty, new Binding("WordDetail.PartOfSpeech"));
            partOfSpeechLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            detailStack.Children.Add(partOfSpeechLabel);

            var lemmaLabel = new Label { Padding = new Thickness(3) };
            lemmaLabel.SetBinding(Label.TextProperty, new Binding("WordDetail.Lemma"));
            lemmaLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            detailStack.Children.Add(lemmaLabel);

            var ipaLabel = new Label { Padding = new Thickness(3) };
            // The format wraps the value in brackets: an IPA value of tɛst is shown as [tɛst].
            ipaLabel.SetBinding(Label.TextProperty, new Binding("WordDetail.IPA", stringFormat: "[{0}]"));
            ipaLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            detailStack.Children.Add(ipaLabel);

            wordRowRoot.Children.Add(detailStack);

            var exampleFlex = new FlexLayout
            {
                Direction = Microsoft.Maui.Layouts.FlexDirection.Row,
                Margin = new Thickness(0, 0)
            };
            Grid.SetColumn(exampleFlex, 0);
            // The example line spans columns 0 through 3 of the second row, which leaves column 4
            // free for the menu.
            Grid.SetColumnSpan(exampleFlex, 4);
            Grid.SetRow(exampleFlex, 1);

            var exampleSpeakButton = new Button
            {
                Padding = new Thickness(2),
                BackgroundColor = Colors.Transparent,
                BorderColor = Colors.Transparent
            };
            exampleSpeakButton.SetBinding(Button.TextProperty, new Binding("WordDetail.Ex"));
            // Unlike the top speak button, this one takes SpeakCommand from the nearest ancestor
            // whose binding context is an ImportLessonViewModel, and it passes WordDetail.Example
            // as the parameter.
            exampleSpeakButton.SetBinding(Button.CommandProperty, new Binding("SpeakCommand",
                source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(ImportLessonViewModel))));
            exampleSpeakButton.SetBinding(Button.CommandParameterProperty, new Binding("WordDetail.Example"));
            exampleFlex.Children.Add(exampleSpeakButton);

            var exampleLabel = new Label { LineBreakMode = LineBreakMode.WordWrap };
            exampleLabel.SetBinding(Label.TextProperty, new Binding("WordDetail.Example"));
            exampleLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            exampleFlex.Children.Add(exampleLabel);

            wordRowRoot.Children.Add(exampleFlex);

            var menuContainer = new ContextMenuContainer
            {
                Margin = new Thickness(0, 0, 30, 0)
            };
            Grid.SetColumn(menuContainer, 4);
            Grid.SetRow(menuContainer, 0);

            var lookupItem = new ContextMenuItem();
            lookupItem.SetValue(ContextMenuItem.TextProperty, "AI Lookup");
            lookupItem.SetBinding(ContextMenuItem.CommandProperty, new Binding("BindingContext.AddAIWordCommand", source: pageRoot));
            // The grid inherits the row item as its binding context, so the page's command
            // receives the word that was clicked.
            lookupItem.SetBinding(ContextMenuItem.CommandParameterProperty, new Binding("BindingContext", source: wordRowRoot));

            // Items are appended to the collection the property already holds; if that value is
            // not a Collection<ContextMenuItem>, the cast throws InvalidCastException.
            var menuItems = (Collection<ContextMenuItem>)menuContainer.GetValue(ContextMenuContainer.MenuItemsProperty);
            menuItems.Add(lookupItem);

            var deleteItem = new ContextMenuItem();
            deleteItem.SetValue(ContextMenuItem.TextProperty, "Delete");
            // Delete follows the same pattern as lookup, so DeleteLessonWordCommand on the page's
            // binding context receives the row item.
            deleteItem.SetBinding(ContextMenuItem.CommandProperty, new Binding("BindingContext.DeleteLessonWordCommand", source: pageRoot));
            deleteItem.SetBinding(ContextMenuItem.CommandParameterProperty, new Binding("BindingContext", source: wordRowRoot));
            menuItems.Add(deleteItem);

            var menuLabel = new Label { Text = "≡" };
            menuLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
            // The container's only visible content is this ≡ label, colored like the other text.
            menuContainer.Content = menuLabel;

            wordRowRoot.Children.Add(menuContainer);

            // The grid is the root element of each generated row.
            return wordRowRoot;
        });
    }
}
