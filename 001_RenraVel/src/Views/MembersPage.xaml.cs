using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// Admin member search; tapping a member opens MemberDetailPage.
/// </summary>
public partial class MembersPage : ContentPage
{
    public MembersPage(MembersViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
