/*
 * Hosts a lesson on a tablet as two panes in one grid: Pane1Host holds the YouTube player view,
 * and Pane2Host shows a view lifted out of a LessonItemPage, ReadingPage or FlashcardPage. Setting
 * CurrentLesson through the Shell query loads the lesson list, mounts the lesson view, loads items
 * and then the video. OnSizeAllocated, PageTypeMessage and the splitter drags all lead to
 * ApplyOrientationLayout, which sizes rows or columns from orientation, single-pane mode and
 * stored split ratios. Hardware back, Shell pop navigation and TryBackPaneAsync return the right
 * pane to the lesson list before the page itself is left. OnDisappearing unmounts both panes and
 * OnAppearing remounts the cached views.
 */
using APES.MAUI;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.Messaging;

using RenraVel.Messages;
using RenraVel.ViewModels;
using RenraVel.Services;
using RenraVel.Services.Remote;

using Microsoft.Extensions.Logging;

using System.Threading.Tasks;

namespace RenraVel.Views;
[QueryProperty(nameof(CurrentLesson), nameof(CurrentLesson))]
public partial class TabletHostPage : ContentPage, ITabletHost
{
    /// <summary>
    /// Shared view model; the constructor sets its TabletHost to this page, and the player and
    /// lesson pages are built from it.
    /// </summary>
    private readonly LessonItemViewModel _vm;
    private readonly TTSService _ttsService;
    private readonly AudioManagerService _audioManagerService;
    private readonly ILexemeGradeApiClient _lexemeGradeApi;
    /// <summary>
    /// Fraction of page width (landscape) or height (portrait) given to pane 1; splitter drags
    /// update these, and ApplyOrientationLayout reuses them when resetRatio is false.
    /// </summary>
    private double _lastLandscapeRatio = 0.32;
    private double _lastPortraitRatio = 0.42;
    YTPlayerView? _ytView;
    LessonItemPage? _lessonPage;
    FlashcardPage? _flashcardPage;
    ReadingPage? _readingPage;

    /// <summary>
    /// Which view Pane2Host shows; any value other than LessonItems makes back navigation return to
    /// the lesson list instead of leaving the page.
    /// </summary>
    private RightPaneMode _rightPaneMode = RightPaneMode.LessonItems;

    /// <summary>
    /// Last positive size from OnSizeAllocated; ResetPageType relays out with it when the page type
    /// changes without a resize.
    /// </summary>
    private double _width;
    private double _height;
    private bool _isLandscape;

    /// <summary>
    /// Smallest size either pane may take when splitting or dragging.
    /// </summary>
    private const double MinPaneSize = 180;
    /// <summary>
    /// Pane size captured when a drag starts; TotalX/TotalY are cumulative from the start, so each
    /// step computes start plus total.
    /// </summary>
    private double _dragStartCol1;
    private double _dragStartRow1;

    /// <summary>
    /// False until the first positive OnSizeAllocated; that first call only lays out and refreshes
    /// the right pane, skipping the player resize and reading grade update.
    /// </summary>
    private bool _layoutReady = false;

    /// <summary>
    /// Root views detached from their pages by TakeContent and kept here, so each page gives up its
    /// view only once and the same view can be remounted into Pane2Host.
    /// </summary>
    private View? _lessonContent;
    private View? _ytContent;
    private View? _readingContent;
    private View? _flashcardContent;
    public TabletHostPage(LessonItemViewModel vm
        , TTSService ttsService
        , AudioManagerService audioManagerService
        , ILexemeGradeApiClient lexemeGradeApi)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        _ttsService = ttsService;
        _audioManagerService = audioManagerService;
        _lexemeGradeApi = lexemeGradeApi;
        // The popup is given the same view model that raised the request.
        _vm.RequestShowVoiceSettingPopup += async (_, __) =>
        {
            await this.ShowPopupAsync(new VoiceSettingPopup(_vm));
        };

        // Any PageTypeMessage relays out for the current page type and resizes the player; neither
        // call is awaited, so the handler returns at once.
        WeakReferenceMessenger.Default.Register<PageTypeMessage>(this, (r, m) =>
        {
            ResetPageType();
            ResizeYoutubePlayerAsync();
        });

        vm.TabletHost = this;
    }
    public RightPaneMode CurrentRightPaneMode() => _rightPaneMode;
    async Task ResetPageType()
    {

        // 先依目前容器和目前 mode 決定 Pane1Host 的格子位置
        ApplyOrientationLayout(_width, _height, resetRatio: false);

        // ⚠️關鍵：等 MAUI / Android native layout 真正套用選取題 A 之類的尺寸
        await RefreshRightPaneAfterLayoutAsync();
    }
    /// <summary>
    /// Runs on the main thread: waits 80 ms, sets Pane2Host visibility, invalidates measure, waits
    /// another 80 ms, then, only on a tablet in landscape with the lesson list showing, asks the
    /// lesson page to refresh its collection view.
    /// </summary>
    async Task RefreshRightPaneAfterLayoutAsync()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // 先讓 Android native view layout 真正完成
            await Task.Delay(80);

            // The right pane is hidden only in single-pane mode with the 🎬 page type; in dual-pane
            // mode it is always shown.
            bool showRightPane =
                !_vm.IsSinglePane ||
                (_vm.IsSinglePane && _vm.PageTypeText != "🎬");

            Pane2Host.IsVisible = showRightPane;

            if (showRightPane)
            {
                Pane2Host.InvalidateMeasure();

                // 注意：不要再 ForcePaneLayoutRefresh()
                // 因為它可能會重新讓租字/Flashcard 吃到舊寬度
            }

            RootGrid.InvalidateMeasure();

            await Task.Delay(80);

            // 只 refresh lesson list，不重建 pane，不移動 Content
            if (DeviceInfo.Current.Idiom == DeviceIdiom.Tablet &&
                _isLandscape &&
                _lessonPage != null &&
                _rightPaneMode == RightPaneMode.LessonItems)
            {
                await _lessonPage.ForceRefreshCollectionView();
            }
        });
    }
    /// <summary>
    /// Hands a page's root view to the caller. A second call on the same page throws, because the
    /// first left Content null; callers therefore cache the result in the _…Content fields. A null
    /// page returns null.
    /// </summary>
    private View TakeContent(ContentPage page)
    {
        if (page == null)
            return null;

        var content = page.Content;

        if (content == null)
            throw new InvalidOperationException($"{page.GetType().Name}.Content is null.");

        // 🔥 先把原本 ContentPage 的 Content 斷開
        page.Content = null;

        return content;
    }

    /// <summary>
    /// Mounts the cached lesson view directly, not through SetPane2Content, so no layout refresh is
    /// forced and _rightPaneMode is left as it was.
    /// </summary>
    async Task ShowLesson()
    {
        if (_lessonContent == null)
            _lessonContent = TakeContent(_lessonPage);

        Pane2Host.Content = _lessonContent;
        Pane2Host.BindingContext = _lessonPage.BindingContext;
    }

    /// <summary>
    /// A null or empty id leaves the player untouched. The player view is created and put in
    /// Pane1Host only once; later calls reload it from CurrentLesson, while videoId only decides
    /// whether the call proceeds.
    /// </summary>
    public async Task LoadYTPage(string videoId)
    {
        if (string.IsNullOrEmpty(videoId))
            return;

        // 🔥 沒有才 new
        if (_ytView == null)
        {
            _ytView = new YTPlayerView(_vm, _lexemeGradeApi);

            // 例如 tablet host page 第一格是 YT page
            Pane1Host.Content = _ytView;
        }

        // 🔥 只 reload，不重建
        await _ytView.UpdateVideoAsync(CurrentLesson);
    }
    /// <summary>
    /// When the same view is already mounted nothing happens, avoiding a remount and a layout pass;
    /// otherwise the old view is detached before the new one is attached, then measures are
    /// invalidated.
    /// </summary>
    void SetPane2Content(View content)
    {
        if (Pane2Host.Content == content)
            return;

        // 先移走舊 content
        Pane2Host.Content = null;

        // 再掛新 content
        Pane2Host.Content = content;

        // 如果這次顯示改變了寬度需求，強制重新 layout
        ForcePaneLayoutRefresh();
    }

    async Task ShowLessonItemPane()
    {
        _rightPaneMode = RightPaneMode.LessonItems;

        // Creates the lesson page only if LoadItems has not already built one.
        if (_lessonPage == null)
            _lessonPage = new LessonItemPage(_vm, _ttsService, _audioManagerService);

        // 🔥 先把 content 拿到手
        if (_lessonContent == null)
            _lessonContent = TakeContent(_lessonPage);

        // 🔥 最好在 mount 前先綁 BindingContext
        Pane2Host.BindingContext = _lessonPage.BindingContext;

        SetPane2Content(_lessonContent);
    }

    async Task ShowReadingPane()
    {
        _rightPaneMode = RightPaneMode.Reading;
        // Reading and flashcard pages are obtained from the view model on first use and kept for
        // later switches.
        if (_readingPage == null)
            _readingPage = await _vm.GetReadingPage();

        if (_readingContent == null)
            _readingContent = TakeContent(_readingPage);
        // Back and OnDisappearing unregister the page's grade messages; showing it registers again.
        _readingPage.RegisterGradeMessage();
        Pane2Host.BindingContext = _readingPage.BindingContext;

        SetPane2Content(_readingContent);
    }

    async Task ShowFlashcardPane()
    {
        _rightPaneMode = RightPaneMode.Flashcard;

        if (_flashcardPage == null)
            _flashcardPage = await _vm.GetFlashcardPage();

        if (_flashcardContent == null)
            _flashcardContent = TakeContent(_flashcardPage);

        Pane2Host.BindingContext = _flashcardPage.BindingContext;

        SetPane2Content(_flashcardContent);
    }

    /// <summary>
    /// Public entry for switching the right pane; each Show… method also sets _rightPaneMode. A
    /// value outside the three cases only changes the stored mode.
    /// </summary>
    public async Task ShowRightPaneModeAsync(RightPaneMode mode)
    {
        _rightPaneMode = mode;

        switch (mode)
        {
            case RightPaneMode.LessonItems:
                await ShowLessonItemPane();
                break;

            case RightPaneMode.Reading:
                await ShowReadingPane();
                break;

            case RightPaneMode.Flashcard:
                await ShowFlashcardPane();
                break;
        }
    }

    /// <summary>
    /// Filled by Shell from the CurrentLesson query parameter; the setter stores the lesson on the
    /// view model and starts LoadItems without awaiting it, so it returns before loading finishes.
    /// </summary>
    public LessonWrapper CurrentLesson
    {
        get => _vm.CurrentLesson;
        set
        {
            _vm.CurrentLesson = value;
            LoadItems(value);
        }
    }

    /// <summary>
    /// Order matters: the lesson list loads first, then a new lesson page is built and its view
    /// shown, then items load, then the video. A null lesson does nothing.
    /// </summary>
    async Task LoadItems(LessonWrapper current)
    {
        if (current == null)
            return;
        await _vm.LoadLessonList(current);
        _lessonPage = new LessonItemPage(_vm, _ttsService, _audioManagerService);

        await ShowLesson();
        await _vm.LoadItemsAsync();
        await LoadYTPage(CurrentLesson.VideoId);
    }
    

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // Zero or negative sizes are ignored, so _width and _height always hold the last positive
        // size.
        if (width <= 0 || height <= 0)
            return;

        _width = width;
        _height = height;

        // Equal sides count as portrait.
        bool landscape = width > height;

        if (!_layoutReady)
        {
            _layoutReady = true;
            _isLandscape = landscape;
            ApplyOrientationLayout(width, height, resetRatio: false);
            RefreshRightPaneAfterLayoutAsync();
            return;
        }

        _isLandscape = landscape;
        ApplyOrientationLayout(width, height, resetRatio: false);

        ResizeYoutubePlayerAsync();


        // Double grade layout when pane 2 is wider than tall or over 520 wide. Example in
        // landscape: Col2 808, height 700 gives double; in portrait: width 480, Row2 600 gives 480
        // > 600 false and 480 > 520 false, so single.
        if (_readingPage != null)
        {
            double pane2Width = _isLandscape ? Col2.Width.Value : width;
            double pane2Height = _isLandscape ? height : Row2.Height.Value;
            bool useDoubleGrade = pane2Width > pane2Height || pane2Width > 520;
            _readingPage.UpdateGradeLayout(useDoubleGrade);
        }


        RefreshRightPaneAfterLayoutAsync();
    }
    private async Task ResizeYoutubePlayerAsync()
    {
        // Before the player view exists there is nothing to resize.
        if (_ytView == null)
            return;

        // 讓 Grid / Pane2Host / WebView 先完成 layout
        await Task.Delay(150);

        await _ytView.ResizePlayerAsync();
    }
    /// <summary>
    /// resetRatio true uses the defaults 0.32 and 0.42 instead of the stored ratios. Landscape puts
    /// both panes in row 1 at columns 0 and 2; portrait puts them in column 0 at rows 1 and 3. Ends
    /// with a measure invalidation.
    /// </summary>
    private void ApplyOrientationLayout(double width, double height, bool resetRatio)
    {
        var _pageTypeText = _vm.PageTypeText;
        bool isSinglePane = _vm.IsSinglePane;
        bool isShowYTPlayer = _vm.PageTypeText == "🎬";

        // Orientation comes from _isLandscape, not from the width and height arguments, so callers
        // set _isLandscape first.
        if (_isLandscape)
        {
            Row1.Height = GridLength.Star;
            SplitterRow.Height = new GridLength(0);
            Row2.Height = new GridLength(0);

            var c1 = GridLength.Star;
            var s = new GridLength(0);
            var c2 = new GridLength(0);
            if (!isSinglePane)
            {
                // Example: width 1200 with ratio 0.32 gives Col1 = 384. With an 8 wide splitter,
                // Col2 = max(180, 1200 − 384 − 8) = 808.
                c1 = new GridLength(resetRatio ? width * 0.32 : width * _lastLandscapeRatio);
                s = new GridLength(8);

                var remain = Math.Max(MinPaneSize, width - c1.Value - s.Value);
                c2 = new GridLength(remain);
            }
            else
            {
                // Single pane: the 🎬 page type gives all width to pane 1, any other gives it all
                // to pane 2; the splitter track stays 0.
                c1 = isShowYTPlayer ? GridLength.Star : new GridLength(0);
                c2 = (!isShowYTPlayer) ? GridLength.Star : new GridLength(0);
            }
            Col1.Width = c1;
            SplitterCol.Width = s;
            Col2.Width = c2;

            Grid.SetRow(Pane1Host, 1);
            Grid.SetColumn(Pane1Host, 0);
            Grid.SetRow(Pane2Host, 1);
            Grid.SetColumn(Pane2Host, 2);

            // Splitter visibility follows orientation alone; in single-pane mode its track is 0
            // and its pan handler returns early.
            VerticalSplitter.IsVisible = true;
            HorizontalSplitter.IsVisible = false;
        }
        else
        {
            // Portrait:
            // 上下兩格
            Col1.Width = GridLength.Star;
            SplitterCol.Width = new GridLength(0);
            Col2.Width = new GridLength(0);

            var r1 = GridLength.Star;
            var s = new GridLength(0);
            var r2 = new GridLength(0);
            if (!isSinglePane)
            {
                // Example: height 1000 with ratio 0.42 gives Row1 = 420. Row2 = max(180, 1000 −
                // top bar − 420 − 8).
                r1 = new GridLength(resetRatio ? height * 0.42 : height * _lastPortraitRatio);
                s = new GridLength(8);
                var remain = Math.Max(MinPaneSize, height - TopBarHeight() - r1.Value - s.Value);
                r2 = new GridLength(remain);
            }
            else
            {
                r1 = isShowYTPlayer ? GridLength.Star : new GridLength(0);
                r2 = (!isShowYTPlayer) ? GridLength.Star : new GridLength(0);
            }
            Row1.Height = r1;
            SplitterRow.Height = s;
            Row2.Height = r2;
            Grid.SetRow(Pane1Host, 1);
            Grid.SetColumn(Pane1Host, 0);
            Grid.SetRow(Pane2Host, 3);
            Grid.SetColumn(Pane2Host, 0);

            VerticalSplitter.IsVisible = false;
            HorizontalSplitter.IsVisible = true;
        }
        ForcePaneLayoutRefresh();
    }

    // Row 0 is Auto: as tall as its tallest shown bar (a hidden bar keeps its old height).
    private double TopBarHeight() => RootGrid.Children.OfType<View>()
        .Where(v => Grid.GetRow(v) == 0 && v.IsVisible).Select(v => Math.Max(0, v.Height)).DefaultIfEmpty(0).Max();

    /// <summary>
    /// Landscape split from the grid's current width (or the page's if the grid is unmeasured),
    /// keeping the current splitter width and clamping both columns to at least MinPaneSize; panes
    /// go in row 0. Example: width 1000, ratio 0.32, splitter 8 gives Col1 320 and Col2 672.
    /// </summary>
    private void ApplyLandscapeDual()
    {
        double width = RootGrid.Width;
        if (width <= 0)
            width = this.Width;

        double col1 = Math.Max(MinPaneSize, width * _lastLandscapeRatio);
        double col2W = Math.Max(MinPaneSize, width - col1 - SplitterCol.Width.Value);

        Row1.Height = GridLength.Star;
        SplitterRow.Height = new GridLength(0);
        Row2.Height = new GridLength(0);

        Col1.Width = new GridLength(col1);
        SplitterCol.Width = new GridLength(SplitterCol.Width.Value);
        Col2.Width = new GridLength(col2W);

        Grid.SetRow(Pane1Host, 0);
        Grid.SetColumn(Pane1Host, 0);

        Grid.SetRow(Pane2Host, 0);
        Grid.SetColumn(Pane2Host, 2);

        VerticalSplitter.IsVisible = true;
        HorizontalSplitter.IsVisible = false;
    }

    /// <summary>
    /// Portrait counterpart using height and _lastPortraitRatio. Example: height 500, ratio 0.42,
    /// splitter 8 gives Row1 210 and Row2 282.
    /// </summary>
    private void ApplyPortraitDual()
    {
        double height = RootGrid.Height;
        if (height <= 0)
            height = this.Height;

        double row1 = Math.Max(MinPaneSize, height * _lastPortraitRatio);
        double row2H = Math.Max(MinPaneSize, height - row1 - SplitterRow.Height.Value);

        Col1.Width = GridLength.Star;
        SplitterCol.Width = new GridLength(0);
        Col2.Width = new GridLength(0);

        Row1.Height = new GridLength(row1);
        SplitterRow.Height = new GridLength(SplitterRow.Height.Value);
        Row2.Height = new GridLength(row2H);

        Grid.SetRow(Pane1Host, 0);
        Grid.SetColumn(Pane1Host, 0);

        Grid.SetRow(Pane2Host, 2);
        Grid.SetColumn(Pane2Host, 0);

        VerticalSplitter.IsVisible = false;
        HorizontalSplitter.IsVisible = true;
    }


    /// <summary>
    /// Acts only in dual-pane landscape with a measured grid. Col1 is clamped to [180, width −
    /// splitter − 180] and Col2 takes the rest. Example: width 1200, start 384, drag +900 gives
    /// 1284, clamped to 1012, so Col2 = 180 and the ratio ≈ 0.843.
    /// </summary>
    private void VerticalSplitter_PanUpdated(object? sender, PanUpdatedEventArgs e)
    {
        if (!_isLandscape || _vm.IsSinglePane)
            return;

        double width = RootGrid.Width;
        if (width <= 0)
            return;

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                _dragStartCol1 = Col1.Width.Value;
                break;

            case GestureStatus.Running:
                double newCol1 = _dragStartCol1 + e.TotalX;
                double maxCol1 = width - SplitterCol.Width.Value - MinPaneSize;
                newCol1 = Math.Max(MinPaneSize, Math.Min(newCol1, maxCol1));

                double newCol2 = width - newCol1 - SplitterCol.Width.Value;

                Col1.Width = new GridLength(newCol1);
                Col2.Width = new GridLength(newCol2);

                // Storing the ratio lets later relayouts, after rotation or a page type change,
                // keep the dragged split.
                _lastLandscapeRatio = newCol1 / width;
                ForcePaneLayoutRefresh();
                ResizeYoutubePlayerAsync();
                break;

            case GestureStatus.Completed:
                break;
        }
    }

    /// <summary>
    /// Portrait counterpart that also subtracts the top bar. Example: height 1000, top bar 60,
    /// start 420, drag −400 gives 20, clamped up to 180; Row2 = 1000 − 60 − 180 − 8 = 752 and the
    /// ratio is 0.18.
    /// </summary>
    private void HorizontalSplitter_PanUpdated(object? sender, PanUpdatedEventArgs e)
    {
        if (_isLandscape || _vm.IsSinglePane)
            return;

        double height = RootGrid.Height;
        if (height <= 0)
            return;

        switch (e.StatusType)
        {
            case GestureStatus.Started:
                _dragStartRow1 = Row1.Height.Value;
                break;

            case GestureStatus.Running:
                double newRow1 = _dragStartRow1 + e.TotalY;
                double maxRow1 = height - TopBarHeight() - SplitterRow.Height.Value - MinPaneSize;
                newRow1 = Math.Max(MinPaneSize, Math.Min(newRow1, maxRow1));

                double newRow2 = height - TopBarHeight() - newRow1 - SplitterRow.Height.Value;

                Row1.Height = new GridLength(newRow1);
                Row2.Height = new GridLength(newRow2);

                // The ratio is taken against the full page height, matching how
                // ApplyOrientationLayout multiplies it back.
                _lastPortraitRatio = newRow1 / height;
                ForcePaneLayoutRefresh();
                ResizeYoutubePlayerAsync();
                break;

            case GestureStatus.Completed:
                break;
        }
    }

    /// <summary>
    /// Called after each layout change, including every drag step; it only invalidates measures and
    /// leaves pane contents in place.
    /// </summary>
    private void ForcePaneLayoutRefresh()
    {
        // 不要再呼叫 YTPlayerView.LoadYT(...)
        // 否則每次 orientation/給個拉 splitter 都可能重新 load / duration / labels

        Pane1Host.InvalidateMeasure();
        Pane2Host.InvalidateMeasure();
        RootGrid.InvalidateMeasure();
    }

    private bool True() => true;
    private bool False() => false;

    /// <summary>
    /// 處理返回（Android 實體返回鍵、螢幕右滑）。
    /// </summary>
    protected override bool OnBackButtonPressed()
    {
        // With a reading or flashcard pane showing, back unregisters the reading page's messages,
        // cancels the flashcard page, starts the switch to the lesson list without awaiting it and
        // returns true to consume the event; otherwise default back handling applies.
        if (_rightPaneMode != RightPaneMode.LessonItems)
        {
            _readingPage?.CleanupMessenger();
            _flashcardPage?.Cancel();
            _ = ShowRightPaneModeAsync(RightPaneMode.LessonItems);
            return true;
        }
        return base.OnBackButtonPressed();
    }

    /// <summary>
    /// Awaitable back for ITabletHost callers: true when it switched to the lesson list, false when
    /// that list was already showing. It only switches panes.
    /// </summary>
    public async Task<bool> TryBackPaneAsync()
    {
        if (_rightPaneMode != RightPaneMode.LessonItems)
        {
            await ShowRightPaneModeAsync(RightPaneMode.LessonItems);
            return true;
        }

        return false;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        //第三層（最後防線）：上一頁 / 系統 pop / 任何會觸發 Navigating(Pop) 的操作

        // Undoes OnDisappearing: the player view is mounted, registered and reloaded again.
        if (_ytView != null && Pane1Host.Content == null)
        {
            _ytView.RegisterMessenger();
            Pane1Host.Content = _ytView;
            _ = _ytView.UpdateVideoAsync(CurrentLesson);
        }

        // Pane2Host was emptied in OnDisappearing; once the lesson view exists, whatever mode was
        // active is remounted.
        if (_lessonContent != null && Pane2Host.Content == null)
            _ = ShowRightPaneModeAsync(_rightPaneMode);

        // Subscribed here and removed in OnDisappearing, so each appearance adds one handler.
        Shell.Current.Navigating += OnShellNavigating;
    }
    protected override void OnDisappearing()
    {
        // Unmounts both panes and their message registrations while the pages and cached views
        // stay in fields for OnAppearing; the player's disappearing call is not awaited.
        _ytView?.OnHostDisappearingAsync();
        _ytView?.CleanupMessenger();
        Pane1Host.Content = null;

        _readingPage?.CleanupMessenger();
        _flashcardPage?.Cancel();

        Pane2Host.Content = null;
        // 用完一定要拿掉，避免 event handler 占住頁面
        Shell.Current.Navigating -= OnShellNavigating;

        base.OnDisappearing();
    }

    private async void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // 只處理返回
        if (e.Source != ShellNavigationSource.Pop)
            return;

        // 沒有子頁面才讓它正常返回
        if (_rightPaneMode == RightPaneMode.LessonItems)
            return;

        // 先阻止原本 Android 物理返回鍵的 Pop
        e.Cancel();

        // 改成我們自己的子面板返回
        await ShowRightPaneModeAsync(RightPaneMode.LessonItems);
    }
}
