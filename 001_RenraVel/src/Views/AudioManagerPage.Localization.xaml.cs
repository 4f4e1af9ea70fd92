/*
 * Page that binds to its given view model and asks it to apply localization once, at construction.
 */
using RenraVel.ViewModels;
using RenraVel.Services;

namespace RenraVel.Views
{
    public partial class AudioManagerPage : ContentPage
    {
        public AudioManagerPage(AudioManagerViewModel viewModel)
        {
            InitializeComponent();
            // Set after InitializeComponent so the bindings declared in the XAML resolve against
            // this view model.
            BindingContext = viewModel;
            
            // Apply localization manually at startup
            if (viewModel != null)
            {
                viewModel.ApplyLocalization();
            }
        }

        protected override void OnAppearing()
        {

            base.OnAppearing();
        }
    }
}
