/*
 * Settings page that gets its view model from the constructor or the app's service provider,
 * reloads the language list on every appearance, and writes the checked reading-mode radio button
 * into the view model.
 */
using RenraVel.ViewModels;
using RenraVel.Resources.Strings;
using Microsoft.Extensions.DependencyInjection; // 取得 DI 所需

namespace RenraVel.Views;

public partial class SettingPage : ContentPage
{
    /// <summary>
    /// GetRequiredService throws if SettingViewModel is not registered.
    /// </summary>
    public SettingPage() : this(App._serviceProvider.GetRequiredService<SettingViewModel>()) { }

    public SettingPage(SettingViewModel viewModel)
    {
        InitializeComponent();
        BindingContext = viewModel;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // 每次進入設定頁，都重新載入語言清單
        if (BindingContext is SettingViewModel vm)
        {
            // This also runs when returning from the language list pages below.
            await vm.LoadLanguageAsync();
        }
    }

    private void OnReadingModeChecked(object sender, CheckedChangedEventArgs e)
    {
        // CheckedChanged fires on both buttons of a switch; only the newly checked one gets
        // through.
        if (sender is RadioButton rb && rb.IsChecked)
        {
            // RadioButton 的值是 Value 屬性
            string? mode = rb.Value?.ToString();
            if (BindingContext is SettingViewModel vm && !string.IsNullOrEmpty(mode))
            {
                vm.ReadingMode = mode;
            }
        }
    }

    // 1. App 語言選單：跳轉至自定義選取頁
    async void OnAppClicked(object sender, EventArgs e)
    {
        // The route string is the target page's class name.
        await Shell.Current.GoToAsync($"/{nameof(AppLanguageListPage)}");
    }
    // 2. 目標語言選單：跳轉至自定義選取頁
    async void OnTargetClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync($"/{nameof(TargetLanguageListPage)}");
    }
    // 3. Native 語言選單：跳轉至自定義選取頁
    async void OnNativeClicked(object sender, EventArgs e)
    {
        await Shell.Current.GoToAsync($"/{nameof(NativeLanguageListPage)}");
    }

    private void SetLocalizedText()
    {
    }
}
