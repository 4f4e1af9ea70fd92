/*
 * Code-behind for the profile page, which ties the shell's side-menu behaviour to the view model's
 * restricted mode and turns button, tab and pointer events into view-model calls or navigation.
 * Some handlers reach the view model by casting BindingContext to ProfileViewModel and quietly do
 * nothing if the cast fails; others go through the _profileVm field directly. The study-record
 * handlers show localized alerts using the view model's Loc lookup. A Grid for one credit
 * statement row is built in code, with each label bound to a CreditTransactionDto property.
 */
using CommunityToolkit.Maui.Markup;
using Zalrator.Contracts.Shared;
using RenraVel.ViewModels;

namespace RenraVel.Views;

[XamlCompilation(XamlCompilationOptions.Compile)]
public partial class MyProfilePage : ContentPage
{
    public MyProfilePage()
    {
        InitializeComponent();

        // Hide side menu on My Profile page
        SetBinding(
            Shell.FlyoutBehaviorProperty,
            new Binding(
                path: nameof(ProfileViewModel.IsRestrictedMode),
                converter: RestrictedFlyoutBehaviorConverter));
    }

    #region Profile Tab

    private void OnCopyIdClicked(object? sender, EventArgs e)
    {
        var vm = BindingContext as ProfileViewModel;
        // A null view model, or an ID that is empty or only whitespace, leaves the clipboard
        // untouched. The copy task is not awaited, so the handler returns at once.
        if (!string.IsNullOrWhiteSpace(vm?.UserId))
            _ = Clipboard.SetTextAsync(vm.UserId);
    }

    #endregion

    #region AU Tab

    private void OnAuTabClicked(object? sender, EventArgs e)
        => LoadAuTab();

    /// <summary>
    /// If the current application is not an App instance, the click does nothing.
    /// </summary>
    private void OnGoToTopupClicked(object? sender, EventArgs e)
        => (Application.Current as App)?.GoToAndResetNavigation("//my-profile/topup");

    #endregion

    #region SRS

    private async void OnSrsSaveClicked(object? sender, EventArgs e)
    {
        // The typed text is captured before the await so that, if no exam date comes back, the
        // entry can be put back to exactly what the user submitted.
        var previousText = SrsStatusEntry.Text;
        var exam = await _profileVm.DLoadOrCreateExamDate(SrsStatusEntry.Text);
        if (exam == null)
        {
            SrsStatusEntry.Text = previousText;
            await DisplayAlertAsync(
                _profileVm.Loc["Chat_ErrorTitle"],
                _profileVm.Loc["Srs_InvalidExamDate"],
                _profileVm.Loc["Common_OK"]);
        }
        else
        {
            // On success the entry shows the returned status instead of the raw input.
            SrsStatusEntry.Text = exam.Status;
        }
    }

    private async void OnSrsCalendarDayPointerPressed(object? sender, PointerEventArgs e)
    {
        if (BindingContext is not ProfileViewModel vm)
            return;

        var key = GetElementKey(e);
        // SingleOrDefault throws if more than one calendar day has the same key.
        var day = vm.SrsCalendarData.SingleOrDefault(w => w.SerializableKey == key);
        // A day with no message gets an untitled alert; otherwise the alert title is the day's
        // date in year-month-day form.
        if (day.SerializedMessage is null)
            await DisplayAlertAsync("", vm.Loc["Srs_NoStudyRecord"], vm.Loc["Common_OK"]);
        else
            await DisplayAlertAsync(day.Key.ToString("yyyy-MM-dd"), day.SerializedMessage, vm.Loc["Common_OK"]);
    }

    #endregion

    private void OnCreditStatementPageUpClicked(object? sender, EventArgs e)
    {
        _profileVm.CreditStatementListPreviousPage();
    }

    private void OnCreditStatementPageDownClicked(object? sender, EventArgs e)
    {
        _profileVm.CreditStatementListNextPage();
    }

    #region "Credit Statements ItemTemplate"

    /// <summary>
    /// Lays out five equal-width columns with auto-height rows; labels with no row set sit in row
    /// 0.
    /// </summary>
    private object LoadDataTemplate()
    {
        var grid = new Grid
        {
            ColumnDefinitions =
            [
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
                new ColumnDefinition { Width = GridLength.Star },
            ],
            RowDefinitions =
            [
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
                new RowDefinition { Height = GridLength.Auto },
            ],
            Padding = new Thickness(0, 8),
        };

        var reasonLabel = new Label();
        reasonLabel.SetBinding(Label.TextProperty, new Binding(nameof(CreditTransactionDto.Reason)));
        // With no row or column set, the label sits at row 0, column 0.
        grid.Children.Add(reasonLabel);

        var totalLabel = new Label();
        // Two decimals with a currency prefix, so 12.5 shows as "NT$ 12.50".
        totalLabel.SetBinding(Label.TextProperty, new Binding(
            path: nameof(CreditTransactionDto.TotalCost),
            stringFormat: "NT$ {0:F2}"));
        totalLabel.IsVisible = true;
        grid.SetColumn(totalLabel, 4);
        grid.Children.Add(totalLabel);

        var timestampLabel = new Label { FontSize = 12 };
        timestampLabel.SetBinding(
            Label.TextProperty,
            nameof(CreditTransactionDto.CreatedAt)
        );
        grid.SetColumn(timestampLabel, 1);
        grid.Children.Add(timestampLabel);

        var deltaLabel = new Label();
        deltaLabel.SetBinding(Label.TextProperty,
            path: nameof(CreditTransactionDto.Delta),
            stringFormat: "{0:F2}");
        deltaLabel.HorizontalTextAlignment = TextAlignment.End;
        grid.SetColumn(deltaLabel, 1);
        grid.Children.Add(deltaLabel);

        var costLabel = new Label();
        // Six decimals keep small unit costs readable, so 0.0123 shows as "NT$ 0.012300"; the
        // label itself is hidden.
        costLabel.SetBinding(
            Label.TextProperty,
            path: nameof(CreditTransactionDto.Cost),
            stringFormat: "NT$ {0:F6}");
        costLabel.IsVisible = false;
        costLabel.HorizontalTextAlignment = TextAlignment.End;
        grid.SetColumn(costLabel, 2);
        grid.Children.Add(costLabel);

        var auUsedLabel = new Label();
        auUsedLabel.SetBinding(
            Label.TextProperty,
            path: nameof(CreditTransactionDto.AuUsed),
            stringFormat: "{0:F2}");
        auUsedLabel.IsVisible = true;
        auUsedLabel.HorizontalTextAlignment = TextAlignment.End;
        grid.SetColumn(auUsedLabel, 3);
        grid.Children.Add(auUsedLabel);

        var noteLabel = new Label();
        noteLabel.SetBinding(Label.TextProperty, nameof(CreditTransactionDto.Note));
        noteLabel.FontSize = 12;
        // The note takes the second row and spans the first four columns.
        grid.SetRow(noteLabel, 1);
        grid.SetColumnSpan(noteLabel, 4);
        grid.Children.Add(noteLabel);

        return grid;
    }

    #endregion
}
