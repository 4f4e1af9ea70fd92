/*
 * Builds a lesson playback page entirely in code: a toolbar, a speak bar, a lesson chooser, a
 * settings panel, the item list and a mode switcher. Every control binds by property name to the
 * page's binding context. The constructor then applies a stored background color and sets up
 * tooltips for when the page loads.
 */
using System;
using RenraVel.Business;
using RenraVel.Converters;
using RenraVel.ViewModels;

namespace RenraVel.Views;

public partial class LessonItemPage : ContentPage
{
    private readonly IToolTipProperties _tooltipProperties;
    private bool _tooltipScheduled;

    private LessonItemPage PageRoot = null!;
    private Grid MainGrid = null!;
    private VerticalStackLayout setting = null!;
    private Picker SpeedPicker = null!;
    private Picker RepeatPickerFirst = null!;
    private Picker PausePicker = null!;
    private Picker RepeatPickerLast = null!;
    private CollectionView ItemCollectionView = null!;

    public LessonItemPage(TooltipViewModel tooltipViewModel)
    {
        InitializeComponent();
        _tooltipProperties = tooltipViewModel;
        // This must follow InitializeComponent, because PageRoot is assigned there. It falls back
        // to "#F9F9F9" when no color is stored.
        PageRoot.BackgroundColor = Color.FromArgb(Preferences.Default.Get("ColorCodeCombinedLabel", "#F9F9F9"));
        SetScheduleTooltip();
    }

    private void InitializeComponent()
    {
        PageRoot = this;
        StyleId ??= "PageRoot";

        Resources = new ResourceDictionary
        {
            { "BoolToIsVisibleConverter", new BoolToIsVisibleConverter() },
            { "InverseBoolToIsVisibleConverter", new InverseBoolToIsVisibleConverter() },
            { "BoolAndConverter", new BoolAndConverter() },
            { "StringNotNullOrEmptyConverter", new StringNotNullOrEmptyConverter() }
        };

        SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
        SetBinding(TitleProperty, new Binding("LessonTitle"));

        // Toolbar
        var chooseLessonItem = new ToolbarItem { Text = "📚" };
        chooseLessonItem.SetBinding(MenuItem.CommandProperty, new Binding("ToggleChooseLessonCommand"));
        ToolbarItems.Add(chooseLessonItem);

        var lessonLastItem = new ToolbarItem { Text = "⬆" };
        lessonLastItem.SetBinding(MenuItem.CommandProperty, new Binding("LessonLastCommand"));
        ToolbarItems.Add(lessonLastItem);

        var lessonNextItem = new ToolbarItem { Text = "⬇" };
        lessonNextItem.SetBinding(MenuItem.CommandProperty, new Binding("LessonNextCommand"));
        ToolbarItems.Add(lessonNextItem);

        var toggleSpeakItem = new ToolbarItem { Text = "🔊" };
        toggleSpeakItem.SetBinding(MenuItem.CommandProperty, new Binding("ToggleSpeakCommand"));
        ToolbarItems.Add(toggleSpeakItem);

        var playRecordingItem = new ToolbarItem { Text = "▶\uFE0E", Order = ToolbarItemOrder.Primary };
        playRecordingItem.SetBinding(MenuItem.CommandProperty, new Binding("PlayRecordingCommand"));
        playRecordingItem.SetBinding(MenuItem.IsEnabledProperty,
            new Binding("LastFilePath", converter: (IValueConverter)Resources["StringNotNullOrEmptyConverter"]));
        ToolbarItems.Add(playRecordingItem);

        var startRecordingItem = new ToolbarItem { Order = ToolbarItemOrder.Primary };
        startRecordingItem.SetBinding(MenuItem.TextProperty, new Binding("RecordingButtonText"));
        startRecordingItem.SetBinding(MenuItem.CommandProperty, new Binding("StartRecordingCommand"));
        ToolbarItems.Add(startRecordingItem);

        var stopRecordingItem = new ToolbarItem { Order = ToolbarItemOrder.Primary };
        stopRecordingItem.SetBinding(MenuItem.TextProperty, new Binding("StopButtonText"));
        stopRecordingItem.SetBinding(MenuItem.CommandProperty, new Binding("StopRecordingCommand"));
        ToolbarItems.Add(stopRecordingItem);

        var createVocabItem = new ToolbarItem { Text = "找生字/片語", Order = ToolbarItemOrder.Primary };
        createVocabItem.SetBinding(MenuItem.CommandProperty, new Binding("CreateVocabCommand"));
        ToolbarItems.Add(createVocabItem);

        var voiceSettingItem = new ToolbarItem { Text = "⚙\uFE0F", Order = ToolbarItemOrder.Primary };
        voiceSettingItem.SetBinding(MenuItem.CommandProperty, new Binding("ShowVoiceSettingPopupCommand"));
        ToolbarItems.Add(voiceSettingItem);

        var rootGrid = new Grid
        {
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };

        // Speak bar
        var speakGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(47)),
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Auto)
            }
        };
        speakGrid.SetBinding(IsVisibleProperty, new Binding("ShowSpeakText"));

        var speakEntry = new Entry
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalTextAlignment = TextAlignment.End,
            FontSize = 24
        };
        speakEntry.SetBinding(Entry.TextProperty, new Binding("SpeakText"));
        Grid.SetColumn(speakEntry, 0);
        speakGrid.Children.Add(speakEntry);

        var clearButton = new Button
        {
            Text = "✗",
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center,
            Margin = new Thickness(10, 0)
        };
        clearButton.SetBinding(Button.CommandProperty, new Binding("ClearTextCommand"));
        Grid.SetColumn(clearButton, 1);
        speakGrid.Children.Add(clearButton);

        var speakButton = new Button
        {
            Text = "🔊",
            Padding = new Thickness(2),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            VerticalOptions = LayoutOptions.Center
        };
        speakButton.SetBinding(Button.CommandProperty, new Binding("SpeakCommand"));
        Grid.SetColumn(speakButton, 2);
        speakGrid.Children.Add(speakButton);

        var speakRepeatPicker = new Picker { ItemsSource = new[] { 0, 1, 2, 3, 4, 5, 6, 7 } };
        speakRepeatPicker.SetBinding(Picker.SelectedItemProperty, new Binding("RepeatFirst"));
        Grid.SetColumn(speakRepeatPicker, 3);
        speakGrid.Children.Add(speakRepeatPicker);

        var speakLoopCheckBox = new CheckBox { Margin = new Thickness(10, 0) };
        speakLoopCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("LoopSentence"));
        Grid.SetColumn(speakLoopCheckBox, 4);
        speakGrid.Children.Add(speakLoopCheckBox);

        var speakLoopLabel = new Label { Text = "↻", Margin = new Thickness(0, 0, 10, 0) };
        Grid.SetColumn(speakLoopLabel, 5);
        speakGrid.Children.Add(speakLoopLabel);

        var speakSpeedPicker = new Picker
        {
            HorizontalOptions = LayoutOptions.Start,
            ItemDisplayBinding = new Binding("Key")
        };
        speakSpeedPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("SpeedList"));
        speakSpeedPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedSpeed"));
        Grid.SetColumn(speakSpeedPicker, 6);
        speakGrid.Children.Add(speakSpeedPicker);

        var speakView = new ContentView { Content = speakGrid };
        Grid.SetRow(speakView, 0);
        rootGrid.Children.Add(speakView);

        // Lesson chooser
        var chooseLessonGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        Grid.SetColumnSpan(chooseLessonGrid, 3);
        chooseLessonGrid.SetBinding(IsVisibleProperty, new Binding("ShowChooseLesson"));

        var lessonPicker = new Picker { ItemDisplayBinding = new Binding("LessonTitle") };
        lessonPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("LessonList"));
        lessonPicker.SetBinding(Picker.SelectedItemProperty, new Binding("CurrentLesson"));
        chooseLessonGrid.Children.Add(lessonPicker);

        var chooseLessonView = new ContentView { Content = chooseLessonGrid };
        Grid.SetRow(chooseLessonView, 0);
        rootGrid.Children.Add(chooseLessonView);

        // Main area
        MainGrid = new Grid
        {
            StyleId = "MainGrid",
            RowSpacing = 0,
            ColumnSpacing = 0,
            Margin = new Thickness(0, 0, 10, 0),
            ColumnDefinitions =
            {
                new ColumnDefinition { Width = new GridLength(0) },
                new ColumnDefinition { Width = new GridLength(50) },
                new ColumnDefinition { Width = GridLength.Star }
            },
            RowDefinitions =
            {
                new RowDefinition { Height = GridLength.Star },
                new RowDefinition { Height = GridLength.Auto }
            }
        };
        Grid.SetRow(MainGrid, 1);
        MainGrid.SetBinding(BindingContextProperty, new Binding("."));

        // Settings panel
        setting = new VerticalStackLayout
        {
            StyleId = "setting",
            Padding = new Thickness(0),
            IsVisible = false,
            HorizontalOptions = LayoutOptions.Start
        };
        Grid.SetRow(setting, 0);
        Grid.SetColumn(setting, 0);
        Grid.SetRowSpan(setting, 1);

        var settingGrid = new Grid
        {
            RowSpacing = 0,
            Margin = new Thickness(7),
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(100)),
                new ColumnDefinition(new GridLength(100))
            }
        };
        for (var row = 0; row < 12; row++)
            settingGrid.RowDefinitions.Add(new RowDefinition(GridLength.Star));

        settingGrid.Children.Add(new Label { Text = "速度:", FontSize = 16 });

        SpeedPicker = new Picker
        {
            StyleId = "SpeedPicker",
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 100,
            ItemDisplayBinding = new Binding("Key")
        };
        SpeedPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("SpeedList"));
        SpeedPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedSpeed"));
        Grid.SetColumn(SpeedPicker, 1);
        settingGrid.Children.Add(SpeedPicker);

        var chunkLabel = new Label { Text = "詞組", FontSize = 16 };
        Grid.SetRow(chunkLabel, 1);
        settingGrid.Children.Add(chunkLabel);

        var chunkSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        chunkSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ByChunk"));
        Grid.SetRow(chunkSwitch, 1);
        Grid.SetColumn(chunkSwitch, 1);
        settingGrid.Children.Add(chunkSwitch);

        var nativeChunkLabel = new Label { Text = "詞組翻譯", FontSize = 16 };
        Grid.SetRow(nativeChunkLabel, 2);
        settingGrid.Children.Add(nativeChunkLabel);

        var nativeChunkSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        nativeChunkSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ShowNativeChunk"));
        Grid.SetRow(nativeChunkSwitch, 2);
        Grid.SetColumn(nativeChunkSwitch, 1);
        settingGrid.Children.Add(nativeChunkSwitch);

        var targetLabel = new Label { Text = "外語", FontSize = 16 };
        Grid.SetRow(targetLabel, 3);
        settingGrid.Children.Add(targetLabel);

        var targetSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        targetSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ShowTarget"));
        Grid.SetRow(targetSwitch, 3);
        Grid.SetColumn(targetSwitch, 1);
        settingGrid.Children.Add(targetSwitch);

        var repeatFirstLabel = new Label { Text = "外語次數(前)", FontSize = 16 };
        Grid.SetRow(repeatFirstLabel, 4);
        settingGrid.Children.Add(repeatFirstLabel);

        RepeatPickerFirst = new Picker
        {
            StyleId = "RepeatPickerFirst",
            ItemsSource = new[] { 0, 1, 2, 3, 4, 5, 6, 7 }
        };
        RepeatPickerFirst.SetBinding(Picker.SelectedItemProperty, new Binding("RepeatFirst"));
        Grid.SetRow(RepeatPickerFirst, 4);
        Grid.SetColumn(RepeatPickerFirst, 1);
        settingGrid.Children.Add(RepeatPickerFirst);

        var pauseLabel = new Label { Text = "停頓（秒）", FontSize = 16 };
        Grid.SetRow(pauseLabel, 5);
        settingGrid.Children.Add(pauseLabel);

        PausePicker = new Picker
        {
            StyleId = "PausePicker",
            ItemDisplayBinding = new Binding("Key")
        };
        PausePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("PauseMsList"));
        PausePicker.SetBinding(Picker.SelectedItemProperty, new Binding("PauseMs", BindingMode.TwoWay));
        Grid.SetRow(PausePicker, 5);
        Grid.SetColumn(PausePicker, 1);
        settingGrid.Children.Add(PausePicker);

        var nativeLabel = new Label { Text = "翻譯(音/文)", FontSize = 16 };
        Grid.SetRow(nativeLabel, 6);
        settingGrid.Children.Add(nativeLabel);

        var nativeGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(45)),
                new ColumnDefinition(new GridLength(45))
            }
        };
        Grid.SetRow(nativeGrid, 6);
        Grid.SetColumn(nativeGrid, 1);

        var playNativeSwitch = new Switch();
        playNativeSwitch.SetBinding(Switch.IsToggledProperty, new Binding("PlayNative"));
        nativeGrid.Children.Add(playNativeSwitch);

        var showNativeSwitch = new Switch();
        showNativeSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ShowNative"));
        Grid.SetColumn(showNativeSwitch, 1);
        nativeGrid.Children.Add(showNativeSwitch);

        settingGrid.Children.Add(nativeGrid);

        var repeatLastLabel = new Label { Text = "外語次數(後)", FontSize = 16 };
        Grid.SetRow(repeatLastLabel, 7);
        settingGrid.Children.Add(repeatLastLabel);

        RepeatPickerLast = new Picker
        {
            StyleId = "RepeatPickerLast",
            ItemsSource = new[] { 0, 1, 2, 3, 4, 5, 6, 7 }
        };
        RepeatPickerLast.SetBinding(Picker.SelectedItemProperty, new Binding("RepeatLast"));
        Grid.SetRow(RepeatPickerLast, 7);
        Grid.SetColumn(RepeatPickerLast, 1);
        settingGrid.Children.Add(RepeatPickerLast);

        var loopLabel = new Label { Text = "循環", FontSize = 16 };
        Grid.SetRow(loopLabel, 8);
        settingGrid.Children.Add(loopLabel);

        var loopGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(new GridLength(40)),
                new ColumnDefinition(new GridLength(30)),
                new ColumnDefinition(new GridLength(30))
            }
        };
        Grid.SetRow(loopGrid, 8);
        Grid.SetColumn(loopGrid, 1);

        var loopSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        loopSwitch.SetBinding(Switch.IsToggledProperty, new Binding("Loop"));
        loopGrid.Children.Add(loopSwitch);

        var loopSentenceCheckBox = new CheckBox { Margin = new Thickness(10, 0, 0, 0) };
        loopSentenceCheckBox.SetBinding(CheckBox.IsCheckedProperty, new Binding("LoopSentence"));
        Grid.SetColumn(loopSentenceCheckBox, 1);
        loopGrid.Children.Add(loopSentenceCheckBox);

        var loopSentenceLabel = new Label { Text = "↻" };
        Grid.SetColumn(loopSentenceLabel, 2);
        loopGrid.Children.Add(loopSentenceLabel);

        settingGrid.Children.Add(loopGrid);

        var playCacheLabel = new Label { Text = "播放快取", FontSize = 16 };
        Grid.SetRow(playCacheLabel, 9);
        settingGrid.Children.Add(playCacheLabel);

        var playCacheSwitch = new Switch { HorizontalOptions = LayoutOptions.Start };
        playCacheSwitch.SetBinding(Switch.IsToggledProperty, new Binding("ToPlayCache"));
        Grid.SetRow(playCacheSwitch, 9);
        Grid.SetColumn(playCacheSwitch, 1);
        settingGrid.Children.Add(playCacheSwitch);

        var ttsProviderPicker = new Picker { IsVisible = true };
        ttsProviderPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("TtsProviderOptions"));
        ttsProviderPicker.SetBinding(Picker.SelectedItemProperty, new Binding("TtsProvider"));
        Grid.SetRow(ttsProviderPicker, 10);
        settingGrid.Children.Add(ttsProviderPicker);

        setting.Children.Add(settingGrid);
        MainGrid.Children.Add(setting);

        // Lesson content
        var contentStack = new StackLayout { HorizontalOptions = LayoutOptions.FillAndExpand };
        Grid.SetRow(contentStack, 0);
        Grid.SetColumn(contentStack, 1);
        Grid.SetColumnSpan(contentStack, 2);

        var controlGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(new GridLength(25)),
                new ColumnDefinition(new GridLength(50)),
                new ColumnDefinition(new GridLength(250)),
                new ColumnDefinition(GridLength.Star)
            }
        };

        var toggleSettingButton = new Button
        {
            Text = "⚙\uFE0F",
            HorizontalOptions = LayoutOptions.Start,
            Margin = new Thickness(0),
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent,
            IsVisible = DeviceInfo.Idiom == DeviceIdiom.Tablet || DeviceInfo.Idiom == DeviceIdiom.Desktop
        };
        toggleSettingButton.Clicked += OnToggleButtonClicked;
        controlGrid.Children.Add(toggleSettingButton);

        var editLabel = new Label { Text = "✎", Margin = new Thickness(0, 0, 0, 0) };
        Grid.SetColumn(editLabel, 1);
        controlGrid.Children.Add(editLabel);

        var editSwitch = new Switch { Margin = new Thickness(0) };
        editSwitch.SetBinding(Switch.IsToggledProperty, new Binding("EditMode", BindingMode.TwoWay));
        Grid.SetColumn(editSwitch, 2);
        controlGrid.Children.Add(editSwitch);

        var playerStack = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.Start };
        Grid.SetColumn(playerStack, 3);

        var recordButton = new Button
        {
            Text = "🎙\uFE0F",
            HeightRequest = 50,
            WidthRequest = 50,
            BackgroundColor = Colors.Transparent,
            BorderColor = Colors.Transparent
        };
        recordButton.Clicked += OnStartRecordingClicked;
        playerStack.Children.Add(recordButton);

        var busyIndicator = new ActivityIndicator();
        busyIndicator.SetBinding(ActivityIndicator.IsRunningProperty, new Binding("IsBusy"));
        busyIndicator.SetBinding(IsVisibleProperty, new Binding("IsBusy"));
        playerStack.Children.Add(busyIndicator);

        var playButton = new Button
        {
            WidthRequest = 50,
            Background = Brush.Transparent,
            BorderColor = Colors.Transparent
        };
        playButton.SetBinding(Button.TextProperty, new Binding("PlayIcon"));
        playButton.SetBinding(Button.CommandProperty, new Binding("TogglePlayingCommand"));
        playerStack.Children.Add(playButton);

        var stopButton = new Button
        {
            Text = "⏹\uFE0F",
            HeightRequest = 50,
            WidthRequest = 50,
            Background = Brush.Transparent,
            BorderColor = Colors.Transparent
        };
        stopButton.SetBinding(IsVisibleProperty, new Binding("IsPlaying"));
        stopButton.SetBinding(Button.CommandProperty, new Binding("StopCommand"));
        playerStack.Children.Add(stopButton);

        var saveAudioButton = new Button
        {
            Text = "💾",
            HeightRequest = 50,
            WidthRequest = 50,
            Background = Brush.Transparent,
            BorderColor = Colors.Transparent
        };
        saveAudioButton.Clicked += ToSaveAudioAsync;
        playerStack.Children.Add(saveAudioButton);

        controlGrid.Children.Add(playerStack);
        contentStack.Children.Add(controlGrid);

        contentStack.Children.Add(new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Auto),
                new ColumnDefinition(GridLength.Star)
            }
        });

        var syncGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star) }
        };
        syncGrid.SetBinding(IsVisibleProperty, new Binding("IsSync"));

        var syncLabel = new Label
        {
            Text = "背景下載資料中, 請稍候...",
            VerticalOptions = LayoutOptions.Center
        };
        Grid.SetColumn(syncLabel, 1);
        syncGrid.Children.Add(syncLabel);
        contentStack.Children.Add(syncGrid);

        var itemsGrid = new Grid
        {
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalOptions = LayoutOptions.FillAndExpand,
            RowDefinitions =
            {
                new RowDefinition(GridLength.Auto),
                new RowDefinition(GridLength.Star)
            }
        };
        itemsGrid.SetBinding(BindingContextProperty, new Binding("."));

        ItemCollectionView = new CollectionView
        {
            StyleId = "ItemCollectionView",
            VerticalScrollBarVisibility = ScrollBarVisibility.Default,
            ItemsUpdatingScrollMode = ItemsUpdatingScrollMode.KeepLastItemInView,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            SelectionMode = SelectionMode.Single,
            ItemTemplate = new DataTemplate(CreateLessonItemRow)
        };
        Grid.SetRow(ItemCollectionView, 1);
        ItemCollectionView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Items"));
        ItemCollectionView.SelectionChanged += OnItemTapped;
        ItemCollectionView.SetBinding(SelectableItemsView.SelectedItemProperty, new Binding("SelectedLessonItem", BindingMode.TwoWay));
        itemsGrid.Children.Add(ItemCollectionView);

        contentStack.Children.Add(itemsGrid);
        MainGrid.Children.Add(contentStack);

        // Item mode switcher
        var modeStack = new StackLayout { HorizontalOptions = LayoutOptions.CenterAndExpand };
        Grid.SetRow(modeStack, 1);
        Grid.SetColumnSpan(modeStack, 3);

        var modeGroup = new SegmentedButtonGroup { HorizontalOptions = LayoutOptions.Start };
        Grid.SetRow(modeGroup, 0);
        Grid.SetColumn(modeGroup, 2);
        Grid.SetColumnSpan(modeGroup, 2);
        modeGroup.SetBinding(SegmentedButtonGroup.ItemsSourceProperty, new Binding("ItemModeOptions"));
        modeGroup.SetBinding(SegmentedButtonGroup.SelectedItemProperty, new Binding("ItemMode"));
        modeStack.Children.Add(modeGroup);

        MainGrid.Children.Add(modeStack);
        rootGrid.Children.Add(MainGrid);

        Content = rootGrid;
    }

    private void OnItemTapped(object? sender, SelectionChangedEventArgs e)
    {
        // Clearing the selection lets the same row raise SelectionChanged again, but it also
        // pushes null through the two-way SelectedLessonItem binding.
        if (sender is CollectionView collectionView)
            collectionView.SelectedItem = null;
    }

    /// <summary>
    /// Tooltips go on the toolbar items and buttons once the page is loaded, when they exist;
    /// later calls do nothing.
    /// </summary>
    private void SetScheduleTooltip()
    {
        if (_tooltipScheduled) return;
        _tooltipScheduled = true;
        Loaded += (_, _) =>
        {
            foreach (var toolbarItem in ToolbarItems)
            {
                var tip = _tooltipProperties.GetToolTip(toolbarItem.Text);
                if (tip != null)
                    ToolTipProperties.SetText(toolbarItem, tip);
            }
            // Only buttons in the visual tree at load are covered, and each one is looked up by
            // the text it shows at that moment.
            foreach (var button in this.GetVisualTreeDescendants().OfType<Button>())
            {
                var tip = _tooltipProperties.GetToolTip(button.Text);
                if (tip != null)
                    ToolTipProperties.SetText(button, tip);
            }
        };
    }
}
