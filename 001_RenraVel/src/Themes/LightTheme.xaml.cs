/*
 * Code-behind that loads the light theme's XAML resources when constructed.
 */
using Microsoft.Maui.Controls;

namespace RenraVel.Themes
{
    public partial class LightTheme : ResourceDictionary
    {
        public LightTheme()
        {
            InitializeComponent();
        }
    }
}
