/*
 * Builds the member detail page in code: cards of labels, lists and admin-only controls, each
 * bound by path to the view model that the constructor sets as binding context.
 */
using System.Diagnostics.CodeAnalysis;
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Layouts;

namespace RenraVel.Views;

public partial class MemberDetailPage : ContentPage
{
    [UnconditionalSuppressMessage("ReflectionAnalysis", "IL2072", Justification = "DI-managed instances; ctor/handler targets are reflection-preserved")]
    [UnconditionalSuppressMessage("TrimAnalysis", "IL2026", Justification = "MAUI Event handler registration; handlers preserved by framework")]
    public MemberDetailPage(MemberDetailViewModel viewModel)
    {
        InitializeComponent();
        // The bindings made in InitializeComponent resolve against this view model once it is set.
        BindingContext = viewModel;
    }

    private void InitializeComponent()
    {
        this.SetDynamicResource(BackgroundColorProperty, "PageBackgroundColor");
        Title = "會員明細（管理）";

        var mainStack = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 16 };

        // Basic information
        var basicFrame = new Frame();
        if (Application.Current != null && Application.Current.Resources.TryGetValue("CardFrameStyle", out var cardFrameStyle))
            basicFrame.Style = (Style)cardFrameStyle;
        basicFrame.SetDynamicResource(BackgroundColorProperty, "FrameBGColor");

        var basicGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = AutoRows(5)
        };
        basicGrid.Add(Caption("UserId："), 0, 0);
        basicGrid.Add(Bound("Detail.UserId"), 1, 0);
        basicGrid.Add(Caption("Email："), 0, 1);
        basicGrid.Add(Bound("Detail.Email"), 1, 1);
        basicGrid.Add(Caption("暱稱："), 0, 2);
        basicGrid.Add(Bound("Detail.DisplayName"), 1, 2);
        basicGrid.Add(Caption("Email 已驗證："), 0, 3);
        basicGrid.Add(Bound("Detail.EmailConfirmed"), 1, 3);
        basicGrid.Add(Caption("角色："), 0, 4);
        basicGrid.Add(Bound("RolesJoined"), 1, 4);

        basicFrame.Content = new VerticalStackLayout { Spacing = 6, Children = { Header("基本資訊"), basicGrid } };
        mainStack.Children.Add(basicFrame);

        // Subscription information
        var subscriptionFrame = new Frame();
        subscriptionFrame.SetDynamicResource(BackgroundColorProperty, "FrameBGColor");

        var subscriptionGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Star) },
            RowDefinitions = AutoRows(6)
        };
        subscriptionGrid.Add(Caption("方案："), 0, 0);
        subscriptionGrid.Add(Bound("Detail.Subscription.CurrentPlan"), 1, 0);
        subscriptionGrid.Add(Caption("開始時間："), 0, 1);
        subscriptionGrid.Add(Bound("SubscriptionStartedAt"), 1, 1);
        subscriptionGrid.Add(Caption("到期時間："), 0, 2);
        subscriptionGrid.Add(Bound("SubscriptionEndsAt"), 1, 2);
        subscriptionGrid.Add(Caption("自動續約："), 0, 3);
        subscriptionGrid.Add(Bound("Detail.Subscription.AutoRenew"), 1, 3);
        subscriptionGrid.Add(Caption("金流供應商："), 0, 4);
        subscriptionGrid.Add(Bound("Detail.Subscription.PaymentProvider"), 1, 4);
        subscriptionGrid.Add(Caption("外部訂閱ID："), 0, 5);
        subscriptionGrid.Add(Bound("Detail.Subscription.ExternalSubId"), 1, 5);

        subscriptionFrame.Content = new VerticalStackLayout { Spacing = 6, Children = { Header("訂閱資訊"), subscriptionGrid } };
        mainStack.Children.Add(subscriptionFrame);

        // Credits
        var creditsFrame = new Frame();
        creditsFrame.SetDynamicResource(BackgroundColorProperty, "FrameBGColor");
        var creditsStack = new VerticalStackLayout { Spacing = 6 };

        var creditsHeader = NewFlexRow();
        var balanceGrid = FourColumnGrid();
        balanceGrid.Add(Caption("點數："), 0, 0);
        balanceGrid.Add(Bound("Detail.Credits.Balance", "{0:F0}"), 1, 0);
        balanceGrid.Add(Bound("TotalCredits", "{0:F0}"), 2, 0);
        balanceGrid.Add(Bound("Detail.Credits.TotalCreditsExclueUsed", "{0:F0}"), 3, 0);
        creditsHeader.Children.Add(balanceGrid);

        var filterStack = new HorizontalStackLayout { HorizontalOptions = LayoutOptions.End };

        var pageEntry = new Entry { Keyboard = Keyboard.Numeric, WidthRequest = 50, HorizontalTextAlignment = TextAlignment.Center };
        pageEntry.SetBinding(Entry.TextProperty, new Binding("PageNumber"));
        filterStack.Children.Add(pageEntry);

        var pageStepper = new Stepper { Minimum = 1 };
        pageStepper.SetBinding(Stepper.MaximumProperty, new Binding("TotalPages"));
        pageStepper.SetBinding(Stepper.ValueProperty, new Binding("PageNumber"));
        pageStepper.Increment = 1;
        pageStepper.ValueChanged += OnPageChanged;
        filterStack.Children.Add(pageStepper);

        var groupByPicker = new Picker { ItemDisplayBinding = new Binding("Display"), Margin = new Thickness(5, 0) };
        groupByPicker.SetBinding(Picker.ItemsSourceProperty, new Binding("GroupByOptions"));
        groupByPicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedGroupBy"));
        filterStack.Children.Add(groupByPicker);

        var creditSourcePicker = new Picker { ItemDisplayBinding = new Binding("Display"), Margin = new Thickness(5, 0) };
        creditSourcePicker.SetBinding(Picker.ItemsSourceProperty, new Binding("CreditSourceOptions"));
        creditSourcePicker.SetBinding(Picker.SelectedItemProperty, new Binding("SelectedCreditSource"));
        filterStack.Children.Add(creditSourcePicker);

        creditsHeader.Children.Add(filterStack);
        creditsStack.Children.Add(creditsHeader);

        var usageGrid = FourColumnGrid();
        usageGrid.Add(Caption("點數："), 0, 0);
        usageGrid.Add(Bound("Detail.Credits.TotalUsedCredits", "{0:F0}"), 1, 0);
        var auUsedLabel = Bound("TotalAuUsed", "{0:F2}");
        auUsedLabel.IsVisible = true;
        usageGrid.Add(auUsedLabel, 2, 0);
        var costLabel = Bound("TotalCost", "NT$ {0:F2}");
        costLabel.IsVisible = true;
        usageGrid.Add(costLabel, 3, 0);
        creditsStack.Children.Add(usageGrid);

        var adjustGrid = new Grid
        {
            ColumnDefinitions = { new ColumnDefinition(GridLength.Star), new ColumnDefinition(GridLength.Auto), new ColumnDefinition(GridLength.Auto) }
        };
        adjustGrid.SetBinding(IsVisibleProperty, new Binding("IsAdmin"));

        var deltaEntry = new Entry { Keyboard = Keyboard.Numeric, Placeholder = "±點數" };
        deltaEntry.SetBinding(Entry.TextProperty, new Binding("AdjustDelta"));
        adjustGrid.Add(deltaEntry, 0, 0);

        var reasonEntry = new Entry { Placeholder = "理由（必填）" };
        reasonEntry.SetBinding(Entry.TextProperty, new Binding("AdjustReason"));
        adjustGrid.Add(reasonEntry, 1, 0);

        var adjustButton = new Button { Text = "調整" };
        adjustButton.SetBinding(Button.CommandProperty, new Binding("AdjustPointsCommand"));
        adjustGrid.Add(adjustButton, 2, 0);
        creditsStack.Children.Add(adjustGrid);

        var transactionsHeader = Header("點數異動紀錄");
        transactionsHeader.Margin = new Thickness(0, 6, 0, 0);
        creditsStack.Children.Add(transactionsHeader);

        var transactionsView = new CollectionView { SelectionMode = SelectionMode.None };
        transactionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Detail.Credits.Transactions"));
        transactionsView.ItemTemplate = new DataTemplate(new TransactionsTemplate { root = this }.LoadDataTemplate);
        creditsStack.Children.Add(transactionsView);

        var remainingRow = NewFlexRow();
        var remainingGrid = new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Auto)
            },
            RowDefinitions = AutoRows(1),
            HorizontalOptions = LayoutOptions.Start
        };
        var remainingLabel = Bound("Detail.Credits.Balance", "剩餘點數:{0:F0}");
        remainingLabel.Margin = new Thickness(0, 0, 20, 0);
        remainingGrid.Add(remainingLabel, 1, 0);
        remainingRow.Children.Add(remainingGrid);
        creditsStack.Children.Add(remainingRow);

        var groupTransactionsView = new CollectionView { SelectionMode = SelectionMode.None };
        groupTransactionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Detail.Credits.GroupTransactions"));
        groupTransactionsView.ItemTemplate = new DataTemplate(new GroupTransactionsTemplate { root = this }.LoadDataTemplate);
        creditsStack.Children.Add(groupTransactionsView);

        var recordsHeader = Header("點數紀錄");
        recordsHeader.Margin = new Thickness(0, 6, 0, 0);
        recordsHeader.SetDynamicResource(Label.TextColorProperty, "AccentColor");
        creditsStack.Children.Add(recordsHeader);

        var recordsView = new CollectionView { SelectionMode = SelectionMode.None };
        recordsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("Transactions"));
        recordsView.ItemTemplate = new DataTemplate(new CreditRecordsTemplate { root = this }.LoadDataTemplate);
        creditsStack.Children.Add(recordsView);

        creditsFrame.Content = creditsStack;
        mainStack.Children.Add(creditsFrame);

        // Subscription history and payment orders
        var refreshView = new RefreshView();
        refreshView.SetBinding(RefreshView.CommandProperty, new Binding("RefreshCommand"));
        refreshView.SetBinding(RefreshView.IsRefreshingProperty, new Binding("IsBusy"));

        var historyStack = new VerticalStackLayout { Padding = new Thickness(16), Spacing = 16 };
        historyStack.Children.Add(new Label { Text = "Subscription History", FontAttributes = FontAttributes.Bold, FontSize = 18 });

        var subscriptionsView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            EmptyView = new Label { Text = "No subscription history.", Opacity = 0.7 }
        };
        subscriptionsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("SubscriptionRows"));
        subscriptionsView.ItemTemplate = new DataTemplate(new SubscriptionRowTemplate { root = this }.LoadDataTemplate);
        historyStack.Children.Add(subscriptionsView);

        historyStack.Children.Add(new Label { Text = "Payment Orders", FontAttributes = FontAttributes.Bold, FontSize = 18, Margin = new Thickness(0, 8, 0, 0) });

        var paymentsView = new CollectionView
        {
            SelectionMode = SelectionMode.None,
            EmptyView = new Label { Text = "No payment orders.", Opacity = 0.7 }
        };
        paymentsView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("PaymentRows"));
        paymentsView.ItemTemplate = new DataTemplate(new PaymentRowTemplate { root = this }.LoadDataTemplate);
        historyStack.Children.Add(paymentsView);

        refreshView.Content = new ScrollView { Content = historyStack };
        mainStack.Children.Add(refreshView);

        // Role management
        var rolesFrame = new Frame();
        rolesFrame.SetBinding(IsVisibleProperty, new Binding("IsAdmin"));
        rolesFrame.SetDynamicResource(BackgroundColorProperty, "FrameBGColor");

        var rolesView = new CollectionView { SelectionMode = SelectionMode.None };
        rolesView.SetBinding(ItemsView.ItemsSourceProperty, new Binding("RoleItems"));
        rolesView.ItemTemplate = new DataTemplate(new RoleItemTemplate { root = this }.LoadDataTemplate);

        rolesFrame.Content = new VerticalStackLayout { Spacing = 6, Children = { Header("角色管理"), rolesView } };
        mainStack.Children.Add(rolesFrame);

        Content = new ScrollView { Content = mainStack };

        static Label Caption(string text) => new Label { Text = text };

        static Label Header(string text) => new Label { Text = text, FontAttributes = FontAttributes.Bold };

        static Label Bound(string path, string format = null)
        {
            var label = new Label();
            label.SetBinding(Label.TextProperty, new Binding(path, stringFormat: format));
            return label;
        }

        static RowDefinitionCollection AutoRows(int count)
        {
            var rows = new RowDefinitionCollection();
            for (var i = 0; i < count; i++)
                rows.Add(new RowDefinition(GridLength.Auto));
            return rows;
        }

        static Grid FourColumnGrid() => new Grid
        {
            ColumnDefinitions =
            {
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star),
                new ColumnDefinition(GridLength.Star)
            },
            RowDefinitions = AutoRows(1),
            HorizontalOptions = LayoutOptions.Start,
            WidthRequest = 360
        };

        static FlexLayout NewFlexRow() => new FlexLayout
        {
            Direction = FlexDirection.Row,
            Wrap = FlexWrap.Wrap,
            JustifyContent = FlexJustify.SpaceAround,
            AlignItems = FlexAlignItems.Start
        };
    }
}
