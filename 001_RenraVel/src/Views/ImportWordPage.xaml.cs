/*
 * Page whose XAML bindings resolve against the view model it receives.
 */
using RenraVel.ViewModels;

namespace RenraVel.Views;
public partial class ImportWordPage : ContentPage
{
    public ImportWordPage(ImportWordViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
