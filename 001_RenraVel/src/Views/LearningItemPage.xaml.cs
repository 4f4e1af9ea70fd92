/*
 * A page that lists learning items, resizes its list when the page size changes, and reloads data
 * through its view model each time it appears. It stops playback when it disappears. Each item's
 * context menu lists every book, marked ♥ or ♡ for membership, and is rebuilt when the container
 * loads, when its binding context changes, and after every toggle.
 */
using APES.MAUI;
using CommunityToolkit.Maui.Core.Primitives;
using CommunityToolkit.Maui.Extensions;
using Zalrator.Domain.Entities;
using RenraVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace RenraVel.Views;

public partial class LearningItemPage : ContentPage
{
    private LearningItemViewModel _vm;
    private readonly IServiceProvider _sp;

    public LearningItemPage(LearningItemViewModel vm, IServiceProvider sp)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
        _sp = sp;
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);

        // 取得 ViewModel 的參考
        if (BindingContext is LearningItemViewModel vm)
        {
            // Runs on every size allocation, so the view model recomputes its span from the
            // current page width and height.
            vm.UpdateSpan(width, height);
            // For example, a page height of 800 gives the list a height of 750.
            collectionView.HeightRequest = height - 50; // 微調高度避免捲動條
        }    
    }

    private async void OnShowSrsSettingClicked(object sender, EventArgs e)
    {
        // The popup gets a view model resolved from the service provider, not the page's _vm
        // field.
        var vm = _sp.GetRequiredService<LearningItemViewModel>();
        await this.ShowPopupAsync(new SrsSettingPopup(vm));
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is LearningItemViewModel vm)
        {
            // Initialize finishes before LoadItemsAsync starts, and both run on every appearance.
            await vm.Initialize();
            await vm.LoadItemsAsync();

        }
    }

    protected override async void OnDisappearing()
    {
        base.OnDisappearing();

        if (BindingContext is LearningItemViewModel vm)
            vm.StopPlayAll();
    }

    private void OnFlyoutHostLoaded(object sender, EventArgs e)
    {
        if (sender is ContextMenuContainer cmContainer)
        {
            BuildMenuAsync(cmContainer);
        }
    }

    private void OnFlyoutHostBindingContextChanged(object sender, EventArgs e)
    {
        if (sender is ContextMenuContainer cmContainer)
        {
            // Rebuilding on a binding-context change keeps the menu in step with whichever item
            // the container now shows.
            BuildMenuAsync(cmContainer);
        }
    }

    private async Task BuildMenuAsync(ContextMenuContainer cmContainer)
    {
        if (BindingContext is not LearningItemViewModel vm)
            return;

        // Returns without a menu while the content is not bound to a LearningItemWrapper.
        var item = (cmContainer.Content as View)?.BindingContext as LearningItemWrapper;
        if (item == null)
            return;

        var books = await vm.GetBooksAsync();
        var currentBookIds = await vm.GetBookIdsForItemAsync(item);

        // Clearing first keeps repeated builds from piling up duplicate entries.
        cmContainer.MenuItems.Clear();

        if (books.Count == 0)
        {
            cmContainer.MenuItems.Add(new ContextMenuItem
            {
                Text = "（尚無學習本）",
                IsEnabled = false
            });
            return;
        }

        foreach (var book in books)
        {
            // An item in book A but not B gives "♥ A" and "♡ B".
            var isInBook = currentBookIds.Contains(book.LBUid);
            var prefix = isInBook ? "♥ " : "♡ ";

            var menuItem = new ContextMenuItem
            {
                Text = prefix + book.Title,
                Command = new Command(async o =>
                {
                    // The parameter's membership flag is fixed when the menu is built, so the
                    // rebuild below gives the next click the updated state.
                    await vm.ToggleArchiveCommand.ExecuteAsync((ToggleParamOfLearningItem)o!);

                    // 重新整理自己，讓前面 ♥ / ♡ 會更新
                    await BuildMenuAsync(cmContainer);
                }),
                CommandParameter = new ToggleParamOfLearningItem(item, book, isInBook, cmContainer)
            };

            cmContainer.MenuItems.Add(menuItem);
        }
    }
}
