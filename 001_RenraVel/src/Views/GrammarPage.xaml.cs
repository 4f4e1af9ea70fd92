using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// Grammar browser: the grammar of the groups given by the "ids" query (a JSON array of group
/// ids) as HTML, and the topics of the target language.
/// </summary>
public partial class GrammarPage : ContentPage
{
    private readonly GrammarViewModel _vm;
    private bool _loaded;

    public GrammarPage(GrammarViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
        _vm = vm;
    }

    /// <summary>
    /// Loads once, when the ids have arrived: LoadItemsAsync appends the topics, so a second load
    /// would list them twice.
    /// </summary>
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        if (_loaded || string.IsNullOrEmpty(_vm.SerializedIds))
            return;

        _loaded = true;
        await _vm.LoadItemsAsync();
    }
}
