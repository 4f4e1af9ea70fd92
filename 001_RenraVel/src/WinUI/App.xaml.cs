/*
 * Windows application entry: runs Velopack's startup handling before XAML initialization, then
 * builds the shared MAUI app.
 */
using Microsoft.Maui.Hosting;

namespace RenraVel.WinUI
{
    public partial class App : MauiWinUIApplication
    {
        public App()
        {
			Velopack.VelopackApp.Build()
				 .Run();
			this.InitializeComponent();
        }

        protected override MauiApp CreateMauiApp()
            => MauiProgram.CreateMauiApp();
    }
}
