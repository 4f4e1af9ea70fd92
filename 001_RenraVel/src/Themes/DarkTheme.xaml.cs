/*
 * Code-behind that loads the dark theme's XAML resources when constructed.
 */
using Microsoft.Maui.Controls;

namespace RenraVel.Themes
{
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            InitializeComponent();
        }
    }
}
