/*
 * Sets up the application at start: it applies a default font size and a light or dark theme from
 * the saved reading mode, keeps the service provider in a static property, and hooks process-wide
 * handlers that log unhandled and unobserved task exceptions. Billing errors raised through the
 * global error hub are shown on the main thread as alerts that send the user to the library route,
 * and other errors are only logged. Incoming app links are parsed into a campaign context that is
 * set in app state and also saved to the store. Each created window hosts a new AppShell.
 */
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services.Sync;
using RenraVel.Themes;

namespace RenraVel;

public partial class App : Application
{
    #region Properties
    /// <summary>
    /// Assigned by the constructor, so it is null until App has been constructed.
    /// </summary>
    public static IServiceProvider _serviceProvider { get; private set; }
    #endregion

    #region Constructors
    public App(IServiceProvider serviceProvider, ISyncService syncService, IGlobalErrorHub errors)
    {
        InitializeComponent();
        Application.Current.Resources["DefaultFontSize"] = 18d;
        _serviceProvider = serviceProvider;

        string readingMode = AppSettings.ReadingMode;
        // Clearing first leaves exactly one theme dictionary merged. Any reading mode other than
        // "Dark" selects the light theme.
        Application.Current.Resources.MergedDictionaries.Clear();
        var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
        ResourceDictionary theme = readingMode == "Dark" ? new DarkTheme() : new LightTheme();
        mergedDictionaries.Add(theme);

        AppDomain.CurrentDomain.UnhandledException += (sender, e) =>
        {
            if (e.ExceptionObject is Exception ex)
            {
                LogHelper.Error("💥 Unhandled Exception: " + ex.Message);
                LogHelper.Error("StackTrace: " + ex.StackTrace);
                if (ex.InnerException != null)
                {
                    LogHelper.Error("InnerException:" + ex.InnerException.Message);
                }
            }
        };

        TaskScheduler.UnobservedTaskException += (sender, e) =>
        {
            LogHelper.Error("💥 Unobserved Task Exception: " + e.Exception.Message);
            LogHelper.Error("StackTrace: " + e.Exception.StackTrace);
            // Once the exception is logged, marking it observed stops the task scheduler from
            // treating it as unhandled.
            e.SetObserved();
        };

        HandleBillingExcetions(errors);
        CampaignContextStore.TryLoadAsync();
    }
    #endregion

    #region Methods
    private async Task HandleBillingExcetions(IGlobalErrorHub errors)
    {
        errors.ErrorRaised += async (_, ex) =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                // Unwraps one level only, so a billing exception wrapped once still matches the
                // cases below.
                ex = ex.InnerException ?? ex;
                switch (ex)
                {
                    case CreditNotEnoughException notEnough:
                        await Application.Current.MainPage.DisplayAlertAsync("點數不足",
                            notEnough.Message ?? $"目前餘額：{notEnough.CurrentBalance:0}\n請訂閱或購買點數以繼續使用。", "Ok");
                        await Shell.Current.GoToAsync("///mylibrary");
                        break;
                    case CreditOverdrawnException overdrawn:
                        await Application.Current.MainPage.DisplayAlertAsync("點數不足",
                            overdrawn.Message ?? $"目前餘額：{overdrawn.BalanceAfter:0.##}\n請訂閱或購買點數以繼續使用。", "Ok");
                        await Shell.Current.GoToAsync("///mylibrary");
                        break;
                    default:
                        LogHelper.Error(ex.Message);
                        break;
                }
            });
        };
    }

    protected override void OnAppLinkRequestReceived(Uri uri)
    {
        base.OnAppLinkRequestReceived(uri);
        var campaignContext = CampaignContextParser.FromUri(uri);
        AppState.SetCampaignContext(campaignContext);
        CampaignContextStore.SaveAsync(campaignContext);
    }

    /// <summary>
    /// Goes to an absolute route ("//…"), which replaces the current navigation stack instead of
    /// pushing onto it.
    /// </summary>
    public Task GoToAndResetNavigation(string route)
    {
        return Shell.Current.GoToAsync(route);
    }

    protected override Window CreateWindow(IActivationState activationState)
    {
        return new Window(new AppShell());
    }
    #endregion
}
