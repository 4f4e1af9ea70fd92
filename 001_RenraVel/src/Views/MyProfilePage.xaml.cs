/*
 * Shows the signed-in user's profile through an injected MyProfileViewModel and reloads it from
 * credit history page 1 each time the page appears. The language buttons navigate through Shell
 * routes, and the copy button puts the view model's UserId on the clipboard. The page keeps a
 * 1-based credit page number, shared by OnAppearing and the Prev/Next handlers, and asks the view
 * model to load that page. Row layouts for credit transactions and payment orders are built in
 * code.
 */
using RenraVel.ViewModels;
using Zalrator.Contracts.Shared;

namespace RenraVel.Views;

/// <summary>
/// Page displaying the logged-in user's profile information including credits.
/// </summary>
public partial class MyProfilePage : ContentPage
{
    /// <summary>
    /// The view model is set as BindingContext after InitializeComponent, so bindings declared on
    /// the page resolve against it.
    /// </summary>
    public MyProfilePage(MyProfileViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        // If BindingContext holds any other type, the page appears without loading anything.
        if (BindingContext is MyProfileViewModel vm)
        {
            // This runs on every appearance, so the profile reloads (credit history page 1) after
            // returning from either language list.
            _credit_page = 1;
            // The literal 1 matches the counter just reset, so the next Prev/Next step starts from
            // page 1.
            await vm.LoadAsync(1);
        }
    }

    async void OnTargetClicked(object sender, EventArgs e) =>
        await Shell.Current.GoToAsync("/TargetLanguageListPage");

    async void OnNativeClicked(object sender, EventArgs e) =>
        await Shell.Current.GoToAsync("/NativeLanguageListPage");

    private void OnCopyIdClicked(object? sender, EventArgs e)
    {
        var vm = BindingContext as MyProfileViewModel;
        // The null-conditional check covers both a missing view model and a blank id. The
        // clipboard task is discarded, so the handler returns without waiting for it.
        if (!string.IsNullOrWhiteSpace(vm?.UserId))
            _ = Clipboard.SetTextAsync(vm.UserId);
    }

    #region Credit history paging

    // The credit history page shown; 1-based.
    private int _credit_page = 1;

    // The view model knows no real page count (it keeps its default), so this is its TotalPages.
    private int _credit_total_pages => (BindingContext as MyProfileViewModel)?.TotalPages ?? 1;

    /// <summary>
    /// When there is no view model, this returns a completed task so callers can await it either
    /// way.
    /// </summary>
    private Task LoadCreditHistoryPageAsync() =>
        BindingContext is MyProfileViewModel vm ? vm.LoadAsync(_credit_page) : Task.CompletedTask;

    private async void OnHistoryPrevClicked(object? sender, EventArgs e)
    {
        // On page 1, Prev does nothing.
        if (_credit_page > 1)
        {
            // The counter moves before the load, so LoadAsync reads the new value: from page 3,
            // Prev loads page 2.
            _credit_page--;
            await LoadCreditHistoryPageAsync();
        }
    }

    private async void OnHistoryNextClicked(object? sender, EventArgs e)
    {
        // The upper bound comes from TotalPages. If TotalPages is 1, Next never advances.
        if (_credit_page < _credit_total_pages)
        {
            _credit_page++;
            await LoadCreditHistoryPageAsync();
        }
    }

    #endregion

    #region "Credit Statements ItemTemplate"

    /// <summary>
    /// This builds a single grid with five equal star columns and three auto rows. Labels without
    /// SetColumn or SetRow stay in row 0, column 0, so the reason and total labels share that cell.
    /// The grid itself is returned as an object.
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
        grid.Children.Add(reasonLabel);

        var totalLabel = new Label();
        // The F2 format with the prefix turns a Cost of 12.5 into "NT$ 12.50".
        totalLabel.SetBinding(Label.TextProperty, new Binding(
            path: nameof(CreditTransactionDto.Cost),
            stringFormat: "NT$ {0:F2}"));
        totalLabel.IsVisible = true;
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
        // This binds the same Cost with six decimals, turning 12.5 into "NT$ 12.500000". The label
        // starts hidden.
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
        grid.SetRow(noteLabel, 1);
        // The note sits on row 1 and spans columns 0 to 3.
        grid.SetColumnSpan(noteLabel, 4);
        grid.Children.Add(noteLabel);

        return grid;
    }

    #endregion

    // Row layout for a payment order: title, amount, date and status.
    private static DataTemplate CreatePaymentOrderRowTemplate() => new(() =>
    {
        // The factory runs once per item and stacks the four labels top to bottom in the order
        // title, amount, date, status.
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
