/*
 * Code-behind for a lesson item page that takes a lesson from Shell query navigation, hands it to
 * the view model to load, and drives the item list's scrolling, a collapsible side panel and
 * per-item context menus. The view model is the binding context and raises events for the voice
 * setting popup and scroll-to-top, while a messenger message scrolls to a given index. Each item's
 * menu is built from the view model's books and the book ids holding that item; choosing an entry
 * toggles membership and rebuilds the menu. On disappearing the page drops its messenger
 * registrations and stops the view model.
 */
using APES.MAUI;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Mvvm.Messaging;
using RenraVel.Messages;
using RenraVel.Services;
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;
using System.Linq;

namespace RenraVel.Views;

[QueryProperty(nameof(CurrentLesson), nameof(CurrentLesson))]
public partial class LessonItemPage : ContentPage

{
    private readonly LessonItemViewModel _vm;
    private readonly TTSService _ttsService;
    private readonly AudioManagerService _audioManagerService;

    public LessonItemPage(LessonItemViewModel vm, TTSService ttsService, AudioManagerService audioManagerService)
    {
        InitializeComponent();

        _vm = vm;
        BindingContext = _vm;
        _ttsService = ttsService;
        _audioManagerService = audioManagerService;
        _vm.RequestShowVoiceSettingPopup += async (_, __) =>
        {
            await this.ShowPopupAsync(new VoiceSettingPopup(_vm));
        };

        // The registration is keyed to this page and removed in OnDisappearing; the scroll is
        // skipped when the items source is not a list of LessonItemWrapper or is empty.
        WeakReferenceMessenger.Default.Register<ScrollToMessage>(this, (r, m) =>
        {
            var items = ItemCollectionView.ItemsSource as IList<LessonItemWrapper>;
            if (items != null && items.Count > 0)
            {
                ItemCollectionView.ScrollTo(m.Index, position: ScrollToPosition.Start, animate: true);
            }
        });
        // Marshalled to the main thread because the view model may raise this event off the UI
        // thread.
        _vm.ScrollToTopRequested += (s, e) =>
 {
     MainThread.BeginInvokeOnMainThread(() =>
     {
         ItemCollectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
     });
 };
    }


    protected override void OnAppearing()
    {
        base.OnAppearing();
        MainThread.BeginInvokeOnMainThread(async () =>
        {

            // The short wait lets the list finish binding before scrolling; if ItemsSource is
            // still null, nothing scrolls.
            await Task.Delay(100);

            if (ItemCollectionView.ItemsSource != null)
            {
                ItemCollectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);
            }
        });
    }

    public LessonWrapper CurrentLesson
    {
        get => _vm.CurrentLesson;
        set
        {
            // Only the first lesson is accepted, so later query values for the same page instance
            // neither replace it nor reload items.
            if (_vm.CurrentLesson != null) return;
            _vm.CurrentLesson = value;
            LoadItems(value);
        }
    }
    private async void LoadItems(LessonWrapper current)
    {
        if (current == null) return;
        // The lesson list load is awaited before the item load starts, keeping the two view model
        // calls in that order.
        await _vm.LoadLessonList(current);
        var route = Shell.Current.CurrentState.Location.OriginalString;
        await _vm.LoadItemsAsync();
    }
    private string? GetScopeString(string route)
    {
        // 例如 "///LoginPage/MainPage" → scope = "MainPage"
        var segments = route.Trim('/').Split('/', StringSplitOptions.RemoveEmptyEntries);
        // For example "///MainPage/Detail" gives "MainPage", a single segment "Home" gives "Home",
        // and "/" gives null.
        if (segments.Length >= 2)
        {
            var topic = segments[0];
            if (topic.Equals("LoginPage", StringComparison.OrdinalIgnoreCase))
            {
                return segments.ElementAtOrDefault(1);
            }
            return topic;
        }
        return segments.FirstOrDefault();
    }
    private async void OnSaveClicked(object sender, EventArgs e)
    {
       
    }
    private async void OnStartRecordingClicked(object sender, EventArgs e)
    {
        _vm.GoToRecordingPageAsync();
    }
    private bool isPanelVisible = false;

    /// <summary>
    /// The flag starts false, so the first click widens column 0 to 200 and shows the setting view;
    /// the next click collapses it to 0 width.
    /// </summary>
    private void ToggleSidePanelVisibility()
    {
        if (isPanelVisible)
        {
            // 隱藏面板
            MainGrid.ColumnDefinitions[0].Width = new GridLength(0);
            setting.IsVisible = false;
            isPanelVisible = false;
        }
        else
        {
            // 顯示面板
            MainGrid.ColumnDefinitions[0].Width = new GridLength(200);
            setting.IsVisible = true;
            isPanelVisible = true;
        }
    }
    private void OnToggleButtonClicked(object sender, EventArgs e)
    {
        ToggleSidePanelVisibility();
    }
    /// <summary>
    /// Both Loaded and BindingContextChanged rebuild, so a container that gets a new item also gets
    /// that item's menu; the task is not awaited.
    /// </summary>
    private void OnFlyoutHostLoaded(object sender, EventArgs e)
    {
        if (sender is ContextMenuContainer host)
        {
            _ = BuildMenuAsync(host);
        }
    }

    private void OnFlyoutHostBindingContextChanged(object sender, EventArgs e)
    {
        if (sender is ContextMenuContainer host)
        {
            _ = BuildMenuAsync(host);
        }
    }

    /// <summary>
    /// Returns without touching the menu if either the page or the container content is not bound
    /// to the expected type.
    /// </summary>
    private async Task BuildMenuAsync(ContextMenuContainer cmContainer)
    {
        var page = this;                            // 這頁本身就是上下文
        var vm = page.BindingContext as LessonItemViewModel;
        if (vm == null) return;

        // 1) 這列卡片
        var item = cmContainer.Content.BindingContext as LessonItemWrapper;
        if (item == null) return;

        // 2) 取得書清單
        var books = await vm.GetBooksAsync();

        // 3) 該 Item 有哪些書
        var containingBookIds = await vm.GetBookIdsForItemAsync(item);

        // The host may have been rebound to another item while loading; that binding builds its own menu.
        if (!ReferenceEquals(cmContainer.Content?.BindingContext, item)) return;

        // 4) 清空 & 重建選單（直接寫在 ContextMenu）
        cmContainer.MenuItems.Clear();

        if (books.Count == 0)
        {
            cmContainer.MenuItems.Add(new ContextMenuItem
            {
                Text = "（尚無學習本）",
                IsEnabled = false
            });
        }
        else
        {
            foreach (var book in books)
            {
                // A book whose LBUid is in the item's book ids shows "♥ Title", any other shows "♡
                // Title".
                var hasIt = containingBookIds.Contains(book.LBUid);
                var prefix = hasIt ? "♥ " : "♡ ";

                var param = new ToggleParamOfLessonItem(item, book, hasIt, cmContainer);

                cmContainer.MenuItems.Add(new ContextMenuItem
                {
                    Text = prefix + book.Title,
                    Command = new Command<object?>(async o =>
                    {
                        // Rebuilding after the toggle refreshes the heart prefixes to the new
                        // membership.
                        var p = (ToggleParamOfLessonItem)o!;
                        await vm.ToggleArchiveCommand.ExecuteAsync(p);

                        // 重建這個 menuHost 的內容
                        await BuildMenuAsync(cmContainer);
                    }),
                    CommandParameter = param
                });
            }
        }
    }
    /// <summary>
    /// Detaching and then reattaching the same source after short waits makes the list regenerate
    /// its item views, after which it scrolls to the top and is remeasured.
    /// </summary>
    public async Task ForceRefreshCollectionView()
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            // 加 delay 讓 MAUI 有空做 render
            await Task.Delay(150);

            var old = ItemCollectionView.ItemsSource;
            ItemCollectionView.ItemsSource = null;

            await Task.Delay(30);

            ItemCollectionView.ItemsSource = old;
            ItemCollectionView.ScrollTo(0, position: ScrollToPosition.Start, animate: false);

            // 若有動態高度，重新量測
            ItemCollectionView.InvalidateMeasure();
        });
    }
    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Unregistering here pairs with the constructor's registration, so scroll messages stop
        // reaching the page while it is hidden.
        WeakReferenceMessenger.Default.UnregisterAll(this);
        _ = _vm.StopAsync();
    }
}
