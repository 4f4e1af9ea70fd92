using RenraVel.ViewModels;

namespace RenraVel.Views;

/// <summary>
/// The friends tab: friends, incoming and outgoing requests, blocked users, and a new request.
/// </summary>
public partial class MyFriendsPage : ContentPage
{
    public MyFriendsPage(MyFriendsViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Every appearance reloads the lists (the local list first, the server's after).
        if (BindingContext is MyFriendsViewModel vm)
            await vm.InitializeAsync();
    }
}
