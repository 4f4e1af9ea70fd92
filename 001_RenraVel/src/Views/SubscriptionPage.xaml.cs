using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// Opens the web site's 升級訂閱 page through a single-sign-on ticket, inside the page.
/// </summary>
public partial class SubscriptionPage : ContentPage
{
    public SubscriptionPage(SubscriptionViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
