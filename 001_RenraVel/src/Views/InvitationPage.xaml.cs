using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// Opens the web site's 邀請朋友 page through a single-sign-on ticket, inside the page.
/// </summary>
public partial class InvitationPage : ContentPage
{
    public InvitationPage(InvitationViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
