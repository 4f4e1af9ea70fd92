using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views;

public partial class MemberDetailPage : ContentPage
{
    private readonly MemberDetailViewModel? _vm;

    public MemberDetailPage(MemberDetailViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Runs on every appearance, so returning to this screen reloads page 1.
        if (BindingContext is MemberDetailViewModel vm)
            await vm.LoadAsync(1);
    }

    private async void OnRoleToggled(object? sender, ToggledEventArgs e)
    {
        if (sender is not BindableObject bo || bo.BindingContext is not RoleItemVm role) return;
        if (BindingContext is not MemberDetailViewModel vm) return;
        // While the view model suppresses role toggles, switch changes it causes itself are
        // ignored, so refreshing roles does not save them back.
        if (vm.IsSuppressingRoleToggle) return;

        await vm.ToggleRoleAsync(role, e.Value);
    }

    private void OnPageChanged(object? sender, ValueChangedEventArgs e)
    {
        if (_vm is null) return;
        // The page control's value is a double; casting truncates it, so 2.7 loads page 2.
        int page = (int)e.NewValue;
        // Not awaited; a load failure is never observed here.
        _ = _vm.LoadAsync(page);
    }
}
