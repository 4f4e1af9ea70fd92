/*
 * Builds the lesson-import screen in code: a course row, a toolbar and a three-column content
 * grid. Every control binds by property name to the page's BindingContext, which this code does
 * not set. Toolbar controls show or hide through the IsTranslating and IsVocab flags. The
 * translation column (ShowNative) and the vocabulary column (NotShowNative) have separate
 * visibility flags. Phrase rows come from LoadPhraseTemplate, one per PhraseItems entry.
 */
using System.Collections.Generic;
using RenraVel.Models;
using RenraVel.ViewModels;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Layouts;

namespace RenraVel.Views;

public partial class ImportLessonPage : ContentPage, IQueryAttributable
{
    /// <summary>
    /// Points at the page itself once InitializeComponent runs.
    /// </summary>
    private ImportLessonPage PageRoot;
    /// <summary>
    /// Holds the three content columns: lesson text, translation (Native) and vocabulary (Vocab).
    /// </summary>
    private Grid Contexts;
    private Grid Context;
    private Grid Native;
    private Grid Vocab;

    public ImportLessonPage()
    {
        // Builds the whole visual tree and assigns Content last.
        InitializeComponent();
    }

    private void InitializeComponent()
    {
        PageRoot = this;
        SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
        this.SetBinding(TitleProperty, "PageTitle");

        var pageGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star)),
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Padding = new Thickness(10)
        };

        var mainGrid = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)),
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(mainGrid, 0);

        // Course selection
        var courseGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(new GridLength(30)),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto))
        };
        Grid.SetColumnSpan(courseGrid, 5);

        var coursePicker = new Picker { ItemDisplayBinding = new Binding("LessonTitle") };
        coursePicker.SetBinding(Picker.ItemsSourceProperty, "Courses");
        coursePicker.SetBinding(Picker.SelectedItemProperty, "SelectedCourse", BindingMode.TwoWay);
        courseGrid.Children.Add(coursePicker);

        var courseCheckBox = new CheckBox();
        Grid.SetColumn(courseCheckBox, 1);
        courseCheckBox.SetBinding(CheckBox.IsCheckedProperty, "IsCheckedCourse");
        courseGrid.Children.Add(courseCheckBox);

        var courseTitleEntry = new Entry { Placeholder = "Coure Title" };
        Grid.SetColumn(courseTitleEntry, 2);
        courseTitleEntry.SetBinding(Entry.TextProperty, "NewCourseTitle");
        courseGrid.Children.Add(courseTitleEntry);

        var addCourseButton = new Button { Text = "+", FontSize = 12 };
        Grid.SetColumn(addCourseButton, 3);
        addCourseButton.SetBinding(Button.CommandProperty, "AddCourseCommand");
        courseGrid.Children.Add(addCourseButton);

        mainGrid.Children.Add(courseGrid);

        // Toolbar
        var toolbarStack = new VerticalStackLayout();
        Grid.SetRow(toolbarStack, 1);

        var toolbarGrid = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(new GridLength(35)),
                new ColumnDefinition(GridLength.Star))
        };

        var toolbarFlex = new FlexLayout
        {
            Direction = FlexDirection.Row,
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.End,
            AlignItems = FlexAlignItems.Start,
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(toolbarFlex, 1);

        var translateButton = new Button { Text = "A⇆文" };
        translateButton.SetBinding(Button.CommandProperty, "TranslateCommand");
        translateButton.SetBinding(VisualElement.IsVisibleProperty, "IsTranslating");
        toolbarFlex.Children.Add(translateButton);

        var levelLabel = new Label
        {
            Text = "程度",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18,
            Margin = new Thickness(5, 3, 5, 0)
        };
        levelLabel.SetBinding(VisualElement.IsVisibleProperty, "IsTranslating");
        toolbarFlex.Children.Add(levelLabel);

        var levelEntry = new Entry { FontSize = 18, WidthRequest = 70 };
        levelEntry.SetBinding(Entry.TextProperty, "Level");
        levelEntry.SetBinding(VisualElement.IsVisibleProperty, "IsTranslating");
        toolbarFlex.Children.Add(levelEntry);

        var saveButton = new Button
        {
            Text = "💾",
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent
        };
        saveButton.SetBinding(Button.CommandProperty, "SaveCommand");
        saveButton.SetBinding(VisualElement.IsVisibleProperty, "IsTranslating");
        toolbarFlex.Children.Add(saveButton);

        var contextLengthLabel = new Label { FontSize = 18 };
        contextLengthLabel.SetBinding(Label.TextProperty, "ContextLength");
        toolbarFlex.Children.Add(contextLengthLabel);

        var translatorLabel = new Label
        {
            Text = "Translator Provider",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            IsVisible = false
        };
        toolbarFlex.Children.Add(translatorLabel);

        var translatorPicker = new Picker { IsVisible = false };
        translatorPicker.SetBinding(Picker.ItemsSourceProperty, "TranslatorOptions");
        translatorPicker.SetBinding(Picker.SelectedItemProperty, "TranslatorSelectedOption");
        toolbarFlex.Children.Add(translatorPicker);

        var aiModelLabel = new Label
        {
            Text = "AI Model",
            FontSize = 16,
            FontAttributes = FontAttributes.Bold,
            IsVisible = false
        };
        toolbarFlex.Children.Add(aiModelLabel);

        var aiModelPicker = new Picker { IsVisible = false };
        aiModelPicker.SetBinding(Picker.ItemsSourceProperty, "AIModelOptions");
        aiModelPicker.SetBinding(Picker.SelectedItemProperty, "AIModelSelectedOption");
        toolbarFlex.Children.Add(aiModelPicker);

        var wordLabel = new Label
        {
            Text = "生字",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18
        };
        wordLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(wordLabel);

        var wordCountEntry = new Entry
        {
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Center,
            Margin = new Thickness(2, 0, 5, 0),
            WidthRequest = 70
        };
        wordCountEntry.SetBinding(Entry.TextProperty, "WordCount");
        wordCountEntry.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(wordCountEntry);

        var phraseLabel = new Label
        {
            Text = "片語",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18
        };
        phraseLabel.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(phraseLabel);

        var phraseCountEntry = new Entry
        {
            FontSize = 14,
            HorizontalTextAlignment = TextAlignment.Center,
            WidthRequest = 70
        };
        phraseCountEntry.SetBinding(Entry.TextProperty, "PhraseCount");
        phraseCountEntry.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(phraseCountEntry);

        var extractButton = new Button { Text = "AI找生字/片語", FontSize = 16 };
        extractButton.SetBinding(Button.CommandProperty, "ExtractLessonWordsAndPhrasesCommand");
        extractButton.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(extractButton);

        var showNativeSwitch = new Microsoft.Maui.Controls.Switch { Margin = new Thickness(10, 0, 0, 0) };
        showNativeSwitch.SetBinding(Microsoft.Maui.Controls.Switch.IsToggledProperty, "ShowNative");
        showNativeSwitch.SetBinding(VisualElement.IsVisibleProperty, "IsVocab");
        toolbarFlex.Children.Add(showNativeSwitch);

        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        busyIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
        toolbarFlex.Children.Add(busyIndicator);

        toolbarGrid.Children.Add(toolbarFlex);
        toolbarStack.Children.Add(toolbarGrid);

        var sourceStack = new HorizontalStackLayout { Spacing = 10, IsVisible = false };

        var sourceUrlEntry = new Entry { WidthRequest = 300, IsVisible = false };
        sourceUrlEntry.SetBinding(Entry.TextProperty, "SourceUrl");
        sourceStack.Children.Add(sourceUrlEntry);

        var lessonTypeLabel = new Label
        {
            Text = "Lesson Type",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18,
            IsVisible = false
        };
        sourceStack.Children.Add(lessonTypeLabel);

        var lessonTypePicker = new Picker
        {
            ItemDisplayBinding = new Binding("Display"),
            IsVisible = false,
            FontSize = 18
        };
        lessonTypePicker.SetBinding(Picker.ItemsSourceProperty, "LessonTypeOptions");
        lessonTypePicker.SetBinding(Picker.SelectedItemProperty, "SelectedLessonTypeOption");
        sourceStack.Children.Add(lessonTypePicker);

        toolbarStack.Children.Add(sourceStack);
        mainGrid.Children.Add(toolbarStack);

        // Lesson content
        Contexts = new Grid
        {
            ColumnDefinitions = new ColumnDefinitionCollection(
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)),
            RowDefinitions = new RowDefinitionCollection(new RowDefinition(GridLength.Star)),
            VerticalOptions = LayoutOptions.FillAndExpand
        };
        Grid.SetRow(Contexts, 2);

        Context = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetColumn(Context, 0);

        var lessonTitleEntry = new Entry { FontSize = 18, Placeholder = "input title here" };
        lessonTitleEntry.SetBinding(Entry.TextProperty, "LessonTitle");
        Context.Children.Add(lessonTitleEntry);

        var speakersLabel = new Label
        {
            Text = "Speakers and Voices",
            VerticalTextAlignment = TextAlignment.Center,
            FontSize = 18,
            LineBreakMode = LineBreakMode.WordWrap
        };
        Grid.SetRow(speakersLabel, 1);
        Grid.SetColumn(speakersLabel, 0);
        Context.Children.Add(speakersLabel);

        var speakersView = new CollectionView { ItemTemplate = new DataTemplate(new SpeakerRowTemplate().LoadDataTemplate) };
        speakersView.SetBinding(ItemsView.ItemsSourceProperty, "Speakers");
        Grid.SetRow(speakersView, 4);
        Grid.SetColumn(speakersView, 1);
        Context.Children.Add(speakersView);

        var contextScroll = new ScrollView();
        Grid.SetRow(contextScroll, 2);
        var contextEditor = new Editor
        {
            Placeholder = "input context here",
            FontSize = 18,
            HeightRequest = 10000
        };
        contextEditor.SetBinding(Editor.TextProperty, "Context");
        contextScroll.Content = contextEditor;
        Context.Children.Add(contextScroll);

        Contexts.Children.Add(Context);

        Native = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetColumn(Native, 1);
        Grid.SetRowSpan(Native, 2);
        Native.SetBinding(VisualElement.IsVisibleProperty, "ShowNative");

        var nativeTitleEditor = new Editor { FontSize = 18 };
        nativeTitleEditor.SetBinding(Editor.TextProperty, "NativeTitle");
        Native.Children.Add(nativeTitleEditor);

        var nativeScroll = new ScrollView();
        Grid.SetRow(nativeScroll, 1);
        var nativeEditor = new Editor { FontSize = 18, HeightRequest = 10000 };
        nativeEditor.SetBinding(Editor.TextProperty, "Native");
        nativeScroll.Content = nativeEditor;
        Native.Children.Add(nativeScroll);

        var nativeChunksScroll = new ScrollView();
        Grid.SetRow(nativeChunksScroll, 2);
        var nativeChunksEditor = new Editor { FontSize = 18, HeightRequest = 10000 };
        nativeChunksEditor.SetBinding(Editor.TextProperty, "NativeChunks");
        nativeChunksScroll.Content = nativeChunksEditor;
        Native.Children.Add(nativeChunksScroll);

        Contexts.Children.Add(Native);

        Vocab = new Grid
        {
            RowDefinitions = new RowDefinitionCollection(
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star),
                new RowDefinition(new GridLength(20)),
                new RowDefinition(GridLength.Star))
        };
        Grid.SetColumn(Vocab, 2);
        Grid.SetRow(Vocab, 0);
        Vocab.SetDynamicResource(VisualElement.BackgroundColorProperty, "EditorBackgroundColor");
        Vocab.SetBinding(VisualElement.IsVisibleProperty, "NotShowNative");

        var wordsView = new CollectionView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            BackgroundColor = Colors.Transparent,
            SelectionMode = SelectionMode.Single,
            ItemTemplate = CreateWordRowTemplate()
        };
        Grid.SetRow(wordsView, 1);
        wordsView.SetBinding(ItemsView.ItemsSourceProperty, "WordItems");
        Vocab.Children.Add(wordsView);

        var separator = new BoxView { HeightRequest = 1, BackgroundColor = Colors.Black };
        Grid.SetRow(separator, 2);
        Vocab.Children.Add(separator);

        var phrasesView = new CollectionView
        {
            VerticalScrollBarVisibility = ScrollBarVisibility.Always,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(LoadPhraseTemplate)
        };
        Grid.SetRow(phrasesView, 3);
        phrasesView.SetBinding(ItemsView.ItemsSourceProperty, "PhraseItems");
        Vocab.Children.Add(phrasesView);

        Contexts.Children.Add(Vocab);
        mainGrid.Children.Add(Contexts);
        pageGrid.Children.Add(mainGrid);

        Content = pageGrid;
    }

    /// <summary>
    /// Row of the phrase list: speak button, the phrase with its sentence as tooltip, its
    /// translation, and the sentence underneath.
    /// </summary>
    private object LoadPhraseTemplate()
    {
        // Two rows: speak button, phrase and translation on top, with the sentence below spanning
        // all three columns.
        var row = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Auto)
            },
            ColumnSpacing = 8
        };

        var speakButton = new Button
        {
            Text = "📢",
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent
        };
        // Resolved against each phrase item, so each item supplies its own SpeakCommand.
        speakButton.SetBinding(Button.CommandProperty, new Binding("SpeakCommand"));
        row.Children.Add(speakButton);

        var targetLabel = new Label { FontSize = 16, FontAttributes = FontAttributes.Bold };
        targetLabel.SetBinding(Label.TextProperty, new Binding("Target"));
        targetLabel.SetBinding(ToolTipProperties.TextProperty, new Binding("Sentence"));
        // A dynamic resource, so the color follows later changes to EditorTextColor.
        targetLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
        Grid.SetColumn(targetLabel, 1);
        row.Children.Add(targetLabel);

        var nativeLabel = new Label { FontSize = 16 };
        nativeLabel.SetBinding(Label.TextProperty, new Binding("Native"));
        nativeLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
        Grid.SetColumn(nativeLabel, 2);
        row.Children.Add(nativeLabel);

        var sentenceLabel = new Label { LineBreakMode = LineBreakMode.WordWrap, Padding = new Thickness(10, 0, 0, 0) };
        sentenceLabel.SetBinding(Label.TextProperty, new Binding("Sentence"));
        sentenceLabel.SetDynamicResource(Label.TextColorProperty, "EditorTextColor");
        Grid.SetRow(sentenceLabel, 1);
        Grid.SetColumnSpan(sentenceLabel, 3);
        row.Children.Add(sentenceLabel);

        return row;
    }
}
