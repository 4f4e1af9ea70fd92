/*
 * Code-behind for the native-language list page. It binds the page to its view model and refreshes
 * that view model each time the page appears.
 */
namespace RenraVel.Views;

public partial class NativeLanguageListPage : ContentPage
{
    private readonly NativeLanguageListViewModel _vm;

    public NativeLanguageListPage(NativeLanguageListViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        // The view model kept in _vm is the one the bindings use, so the refresh in OnAppearing
        // updates what the page shows.
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Both lists are loaded again on every visit.
        await _vm.RefreshAsync();
    }
}
