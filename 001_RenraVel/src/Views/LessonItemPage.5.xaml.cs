/*
 * Code-behind for the lesson item page: the constructor loads the XAML and makes the injected view
 * model the page's binding context, and CreateLessonItemRow builds one lesson row in code instead
 * of markup. Each row stacks edit entries and read-only views in the same grid cells and shows one
 * set or the other through bindings to EditMode and ShowNative. Those flags are read from the
 * enclosing CollectionView's binding context and from the named MainGrid element. Commands come
 * from the row's own item or from the page's view model through PageRoot. Converters for those
 * bindings are fetched by key through FindStaticResource.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using APES.MAUI;
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Internals;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
    public LessonItemPage(LessonItemViewModel viewModel)
    {
        // InitializeComponent runs first so the named XAML elements such as MainGrid and PageRoot
        // exist before anything binds to them.
        InitializeComponent();
        BindingContext = viewModel;
    }

    /// <summary>
    /// Builds one lesson item row: speaker, editable texts, word details, chunk tags and the note / AI lookup menu.
    /// </summary>
    private View CreateLessonItemRow()
    {
        // The returned container is the row's root view. It is placed in column 1 of whatever Grid
        // hosts it. The dynamic resource keeps its background in step if PageBackgroundColor is
        // replaced at runtime.
        var container = new VerticalStackLayout
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.CenterAndExpand,
            Padding = new Thickness(0)
        };
        Grid.SetColumn(container, 1);
        container.SetDynamicResource(VisualElement.BackgroundColorProperty, "PageBackgroundColor");

        // The row gets its own name scope, so the names registered below (RowRoot, CM, FlyoutHost,
        // Ctx) resolve only within this row and do not clash with the same names in sibling rows
        // or the page.
        INameScope nameScope = new NameScope();
        NameScope.SetNameScope(container, nameScope);

        // The five columns are: 45 for the speak button, Auto for the speaker, Star for all text,
        // and two 25-wide menu slots. Several views share column 2 and are made visible
        // alternately.
        var rowRoot = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(45)),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(25)),
                new ColumnDefinition(new GridLength(25))
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star)
            },
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Margin = new Thickness(0, 0, 0, 0)
        };
        nameScope.RegisterName("RowRoot", rowRoot);
        rowRoot.StyleId = "RowRoot";

        // Each call builds a new Binding, so every target gets its own instance. The source walks
        // up to the nearest CollectionView and reads EditMode from that view's binding context,
        // which is not the row item.
        Binding EditModeBinding() => new Binding("BindingContext.EditMode",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CollectionView)));

        // True only when ShowNative (read from MainGrid's binding context) is true and EditMode is
        // false. The inverse converter flips EditMode before BoolAndConverter combines the two
        // values. This makes the read-only views the complement of the edit entries.
        MultiBinding ShowNativeOutsideEditBinding() => new MultiBinding
        {
            Converter = (IMultiValueConverter?)FindStaticResource("BoolAndConverter"),
            Bindings =
            {
                new Binding("BindingContext.ShowNative", source: MainGrid),
                new Binding("BindingContext.EditMode",
                    converter: (IValueConverter?)FindStaticResource("InverseBoolToIsVisibleConverter"),
                    source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestor, typeof(CollectionView)))
            }
        };

        // Hidden item id
        var itemUidLabel = new Label { IsVisible = false };
        itemUidLabel.SetBinding(Label.TextProperty, "ItemUid");
        rowRoot.Children.Add(itemUidLabel);

        var speakButton = new Button
        {
            Text = "🔊",
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center
        };
        // The button sets no row, so it sits in row 0. SpeakCommand is resolved on the row's item.
        Grid.SetColumn(speakButton, 0);
        speakButton.SetBinding(Button.CommandProperty, "SpeakCommand");
        rowRoot.Children.Add(speakButton);

        var speakerLabel = new Label
        {
            LineBreakMode = LineBreakMode.CharacterWrap,
            Margin = new Thickness(0, 0, 6, 0),
            Opacity = 1,
            VerticalOptions = LayoutOptions.Center
        };
        speakerLabel.SetBinding(Label.TextProperty, "Speaker");
        Grid.SetColumn(speakerLabel, 1);
        // Opacity goes to 0 instead of IsVisible going to false. The hidden speaker still measures
        // its text, so the Auto column keeps the same width.
        var hiddenSpeakerTrigger = new DataTrigger(typeof(Label))
        {
            Binding = new Binding("ShowSpeaker"),
            Value = "False"
        };
        hiddenSpeakerTrigger.Setters.Add(new Setter { Property = VisualElement.OpacityProperty, Value = 0d });
        speakerLabel.Triggers.Add(hiddenSpeakerTrigger);
        rowRoot.Children.Add(speakerLabel);

        // Edit mode fields
        var nativeChunksEntry = new Entry { FontSize = 16 };
        // The three edit entries fill rows 0–2 of column 2. They appear only in edit mode, over
        // the cells the read-only layouts use outside it.
        nativeChunksEntry.SetBinding(Entry.TextProperty, "EffectiveNativeChunks");
        Grid.SetColumn(nativeChunksEntry, 2);
        Grid.SetRow(nativeChunksEntry, 0);
        nativeChunksEntry.SetBinding(VisualElement.IsVisibleProperty, EditModeBinding());
        nativeChunksEntry.SetDynamicResource(Entry.TextColorProperty, "AccentBGColor");
        rowRoot.Children.Add(nativeChunksEntry);

        var targetChunksEntry = new Entry { FontSize = 18, FontAttributes = FontAttributes.Bold };
        targetChunksEntry.SetBinding(Entry.TextProperty, "EffectiveTargetChunks");
        Grid.SetColumn(targetChunksEntry, 2);
        Grid.SetRow(targetChunksEntry, 1);
        targetChunksEntry.SetBinding(VisualElement.IsVisibleProperty, EditModeBinding());
        targetChunksEntry.SetDynamicResource(Entry.TextColorProperty, "AccentBGColor");
        rowRoot.Children.Add(targetChunksEntry);

        var nativeEntry = new Entry { FontSize = 16 };
        nativeEntry.SetBinding(Entry.TextProperty, "EffectiveNative");
        Grid.SetColumn(nativeEntry, 2);
        Grid.SetRow(nativeEntry, 2);
        nativeEntry.SetBinding(VisualElement.IsVisibleProperty, EditModeBinding());
        rowRoot.Children.Add(nativeEntry);

        var saveButton = new Button
        {
            Text = "💾",
            WidthRequest = 55,
            HeightRequest = 60,
            BackgroundColor = Colors.Transparent,
            HorizontalOptions = LayoutOptions.End
        };
        Grid.SetColumn(saveButton, 2);
        Grid.SetRow(saveButton, 3);
        saveButton.SetBinding(Button.CommandProperty, "SaveItemCommand");
        // The save button in row 3 shows only while the item reports IsModified, whatever the edit
        // mode.
        saveButton.SetBinding(VisualElement.IsVisibleProperty, "IsModified");
        rowRoot.Children.Add(saveButton);

        // Word details
        var wordDetailLayout = new FlexLayout
        {
            Direction = FlexDirection.Column,
            JustifyContent = FlexJustify.SpaceBetween
        };
        Grid.SetColumn(wordDetailLayout, 2);
        Grid.SetRow(wordDetailLayout, 0);
        // This layout and the chunk tags below share row 0, column 2, and both use the
        // ShowNative-and-not-editing condition, so they appear together.
        wordDetailLayout.SetBinding(VisualElement.IsVisibleProperty, ShowNativeOutsideEditBinding());

        var partOfSpeechLabel = new Label { Padding = new Thickness(5) };
        partOfSpeechLabel.SetBinding(Label.TextProperty, "WordDetail.PartOfSpeech");
        wordDetailLayout.Children.Add(partOfSpeechLabel);

        var lemmaLabel = new Label { Padding = new Thickness(10) };
        lemmaLabel.SetBinding(Label.TextProperty, "WordDetail.Lemma");
        wordDetailLayout.Children.Add(lemmaLabel);

        var ipaLabel = new Label { Padding = new Thickness(5) };
        // The string format wraps the value in square brackets, so a value "kæt" displays as
        // "[kæt]".
        ipaLabel.SetBinding(Label.TextProperty, new Binding("WordDetail.IPA", stringFormat: "[{0}]"));
        wordDetailLayout.Children.Add(ipaLabel);
        rowRoot.Children.Add(wordDetailLayout);

        // Chunk tags
        var chunksLayout = new FlexLayout
        {
            Wrap = FlexWrap.Wrap,
            Direction = FlexDirection.Column,
            AlignItems = FlexAlignItems.End,
            Margin = new Thickness(0, 0, 0, 0),
            JustifyContent = FlexJustify.End
        };
        Grid.SetColumn(chunksLayout, 2);
        Grid.SetRow(chunksLayout, 0);
        // BindableLayout creates one child per element of Chunks from the template built by
        // CreateChunkItemTemplate, and rebuilds as the source changes.
        chunksLayout.SetBinding(BindableLayout.ItemsSourceProperty, "Chunks");
        chunksLayout.SetBinding(VisualElement.IsVisibleProperty, ShowNativeOutsideEditBinding());
        BindableLayout.SetItemTemplate(chunksLayout, CreateChunkItemTemplate());
        rowRoot.Children.Add(chunksLayout);

        // Note / AI lookup menu
        var itemMenu = new ContextMenuContainer();
        Grid.SetColumn(itemMenu, 3);
        Grid.SetRow(itemMenu, 0);

        var noteItem = new ContextMenuItem();
        noteItem.SetValue(ContextMenuItem.TextProperty, "Note");
        // Both menu commands live on the page's view model through PageRoot. The CommandParameter
        // is the row's own binding context, so the page command receives the clicked item.
        noteItem.SetBinding(ContextMenuItem.CommandProperty, new Binding("BindingContext.SetItemNoteCommand", source: PageRoot));
        noteItem.SetBinding(ContextMenuItem.CommandParameterProperty, new Binding("BindingContext", source: rowRoot));
        ((Collection<ContextMenuItem>)itemMenu.GetValue(ContextMenuContainer.MenuItemsProperty)).Add(noteItem);

        var aiLookupItem = new ContextMenuItem();
        aiLookupItem.SetValue(ContextMenuItem.TextProperty, "AI Lookup");
        aiLookupItem.SetBinding(ContextMenuItem.CommandProperty, new Binding("BindingContext.AddAIWordCommand", source: PageRoot));
        aiLookupItem.SetBinding(ContextMenuItem.CommandParameterProperty, new Binding("BindingContext", source: rowRoot));
        ((Collection<ContextMenuItem>)itemMenu.GetValue(ContextMenuContainer.MenuItemsProperty)).Add(aiLookupItem);

        itemMenu.Content = new Label { Text = "≡", HorizontalOptions = LayoutOptions.Center };
        rowRoot.Children.Add(itemMenu);

        // Favourite mark
        var flyoutMenu = new ContextMenuContainer();
        // The favourite menu is registered by name in the row's scope and subscribes to Loaded and
        // BindingContextChanged, so its handlers run on first load and again whenever the row is
        // recycled for a different item.
        nameScope.RegisterName("CM", flyoutMenu);
        flyoutMenu.StyleId = "CM";
        Grid.SetColumn(flyoutMenu, 4);
        Grid.SetRow(flyoutMenu, 0);
        flyoutMenu.Loaded += OnFlyoutHostLoaded;
        flyoutMenu.BindingContextChanged += OnFlyoutHostBindingContextChanged;

        var flyoutHost = new Label
        {
            HorizontalTextAlignment = TextAlignment.Start,
            TextColor = Colors.Red,
            HorizontalOptions = LayoutOptions.Start
        };
        nameScope.RegisterName("FlyoutHost", flyoutHost);
        flyoutHost.StyleId = "FlyoutHost";
        // The red label shows the item's Heart text and is the visible anchor of the favourite
        // menu.
        flyoutHost.SetBinding(Label.TextProperty, "Heart");
        flyoutMenu.Content = flyoutHost;
        rowRoot.Children.Add(flyoutMenu);

        // Native text with examples
        var contextLayout = new FlexLayout
        {
            Direction = FlexDirection.Column,
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.End
        };
        nameScope.RegisterName("Ctx", contextLayout);
        contextLayout.StyleId = "Ctx";
        Grid.SetColumn(contextLayout, 2);
        Grid.SetRow(contextLayout, 1);
        // This layout holds the native text plus the word and phrase examples in row 1. It shares
        // the cell with the target-chunks entry and shows only outside edit mode.
        contextLayout.SetBinding(VisualElement.IsVisibleProperty, ShowNativeOutsideEditBinding());

        var nativeLabel = new Label
        {
            FontSize = 16,
            VerticalOptions = LayoutOptions.Center,
            LineBreakMode = LineBreakMode.WordWrap,
            Margin = new Thickness(0, 0, 0, 0)
        };
        nativeLabel.SetBinding(Label.TextProperty, "EffectiveNative");
        contextLayout.Children.Add(nativeLabel);

        var wordExButton = new Button
        {
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent
        };
        wordExButton.SetBinding(Button.TextProperty, "WordDetail.Ex");
        Grid.SetColumn(wordExButton, 0);
        // The word example button calls SpeakExCommand on the item with no parameter.
        wordExButton.SetBinding(Button.CommandProperty, "SpeakExCommand");
        contextLayout.Children.Add(wordExButton);

        var wordExampleLabel = new Label();
        wordExampleLabel.SetBinding(Label.TextProperty, "WordDetail.Example");
        contextLayout.Children.Add(wordExampleLabel);

        var phraseExButton = new Button
        {
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent
        };
        phraseExButton.SetBinding(Button.TextProperty, "PhraseDetail.Ex");
        // The phrase example button instead takes SpeakCommand from the nearest ancestor binding
        // context of type LessonItemViewModel. It passes PhraseDetail.Example as the parameter, so
        // the phrase text itself is spoken.
        phraseExButton.SetBinding(Button.CommandProperty, new Binding("SpeakCommand",
            source: new RelativeBindingSource(RelativeBindingSourceMode.FindAncestorBindingContext, typeof(LessonItemViewModel))));
        phraseExButton.SetBinding(Button.CommandParameterProperty, "PhraseDetail.Example");
        contextLayout.Children.Add(phraseExButton);

        var phraseExampleLabel = new Label { Padding = new Thickness(10) };
        phraseExampleLabel.SetBinding(Label.TextProperty, "PhraseDetail.Example");
        contextLayout.Children.Add(phraseExampleLabel);
        rowRoot.Children.Add(contextLayout);

        container.Children.Add(rowRoot);
        return container;
    }

    /// <summary>
    /// Looks the key up in the page's resources first, then in the application's. It returns null
    /// when neither has it or when there is no current Application.
    /// </summary>
    private object? FindStaticResource(string key)
    {
        if (Resources.TryGetValue(key, out var value))
            return value;

        // The comparison with true turns the nullable result of the conditional call into a plain
        // bool, so a null Application.Current falls through to null.
        return Application.Current?.Resources.TryGetValue(key, out value) == true ? value : null;
    }
}
