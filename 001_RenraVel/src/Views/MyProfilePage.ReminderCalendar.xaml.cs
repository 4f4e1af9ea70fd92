/*
 * Wires the profile page's reminder calendar to a modal editor and defines a row template for
 * payment orders. Add and edit requests from the calendar control both open the editor on the app
 * frame's navigation stack. The page waits for the editor's result and reloads calendar data only
 * when that result is non-null. Each time the page appears, the view model's load command runs if
 * it can execute.
 */
using Zalrator.Contracts;
using RenraVel.DesignSystem;
using RenraVel.Presentation.Models;
using RenraVel.Services;
using RenraVel.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Input;

namespace RenraVel.Views;

public partial class MyProfilePage : ContentPage
{
    private sealed class TileGroupVm
    {
        public string TileTitle { get; init; } = "";
#pragma warning disable IDE1006
        public List<LessonListRowVm> items { get; init; } = new();
#pragma warning restore IDE1006
        /// <summary>
        /// False for the default empty list and true once items holds at least one row.
        /// </summary>
        public bool HasItems => items.Count > 0;
    }

    private readonly IServiceProvider _sp;

    public MyProfilePage(MyProfileViewModel vm, IServiceProvider sp)
    {
        InitializeComponent();
        BindingContext = vm;
        _sp = sp;

        // Add passes null and edit passes the event's reminder, so one method serves both
        // requests.
        CalendarControl.AddPersonalSessionRequested += async (_, _) => await OpenReminderEditorAsync(null);
        CalendarControl.EditPersonalSessionRequested += async (_, e) => await OpenReminderEditorAsync(e.Reminder);
    }

    private async Task OpenReminderEditorAsync(PersonalReminderEntity? existing)
    {
        // ActivatorUtilities resolves the editor's constructor dependencies from the service
        // provider.
        var editor = ActivatorUtilities.CreateInstance<ReminderEditorPage>(_sp);

        var navPage = AppFrame.Instance ?? throw new InvalidOperationException("App.NavPage is not set yet.");

        await navPage.Navigation.PushModalAsync(editor);

        // The editor stays open until ResultTask completes, and a null result skips the calendar
        // reload.
        var saved = await editor.ResultTask;

        if (saved is not null)
        {
            await LoadCalendarDataAsync();
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (BindingContext is MyProfileViewModel vm)
        {
            // A null LoadCommand, or one whose CanExecute returns false, is skipped.
            if (vm.LoadCommand?.CanExecute(null) == true)
                vm.LoadCommand.Execute(null);
        }
    }

    // Row layout for a payment order: title, amount, date and status.
    private static DataTemplate CreatePaymentOrderRowTemplate() => new(() =>
    {
        var title = new Label();
        title.SetBinding(Label.TextProperty, nameof(PaymentOrderRowVm.Title));

        var amount = new Label();
        amount.SetBinding(Label.TextProperty, nameof(PaymentOrderRowVm.Amount));

        var date = new Label();
        date.SetBinding(Label.TextProperty, nameof(PaymentOrderRowVm.DateText));

        var status = new Label();
        status.SetBinding(Label.TextProperty, nameof(PaymentOrderRowVm.StatusText));

        return new VerticalStackLayout
        {
            Children = { title, amount, date, status }
        };
    });
}
