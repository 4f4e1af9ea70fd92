namespace RenraVel.Views;

public partial class AppLanguageListPage : ContentPage
{
    private readonly AppLanguageListViewModel _vm;

    public AppLanguageListPage(AppLanguageListViewModel vm)
    {
        InitializeComponent();
        _vm = vm;
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The list is loaded again on every visit, in the language currently chosen.
        await _vm.RefreshAsync();
    }
}
