/*
 * Main page that only loads its XAML-defined layout.
 */
using System.Text.Json;

namespace RenraVel.Views
{
    public partial class MainPage : ContentPage
    {
        public MainPage()
        {
            InitializeComponent();
        }

    }
}
