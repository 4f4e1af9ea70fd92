using CommunityToolkit.Maui.Views;
using RenraVel.Infrastructure;
using RenraVel.Views;
namespace RenraVel;

/// <summary>
/// Shell-based navigation host for the application.
/// 
/// Responsibilities:
/// - Own the single Shell instance for the app.
/// - Register routes for all non-root navigable pages.
/// - Perform one-time startup navigation into the bootstrap route.
/// - Own a single navigator instance.
/// </summary>
public partial class AppShell : Shell
{
    private readonly IAppNavigator _navigator;
    private bool _bootstrapped;

    /// <summary>
    /// One-time cold-boot guard.
    /// </summary>
    private static bool _coldBootHandled;

    public AppShell()
    {
        InitializeComponent();
        _navigator = new AppNavigator();       
        Navigating += OnShellNavigating;
        // -------------------------
        // Register global routes for navigation
        // -------------------------
        // BootstrapPage is the shell's first ShellContent route ("///BootstrapPage"); registering
        // the same name as a global route too made every route under it ambiguous.

        // Several of these routes also appear as ShellContent routes in the hidden tab of
        // AppShell.xaml, so the same name exists both as a global route and as a shell element.
        Routing.RegisterRoute(nameof(LoginPage), typeof(LoginPage));
        Routing.RegisterRoute(nameof(MembersPage), typeof(MembersPage));
        Routing.RegisterRoute(nameof(MemberDetailPage), typeof(MemberDetailPage));
        Routing.RegisterRoute(nameof(TabletHostPage), typeof(TabletHostPage));
        Routing.RegisterRoute(nameof(LessonItemPage), typeof(LessonItemPage));
        Routing.RegisterRoute(nameof(FlashcardQuizPage), typeof(FlashcardQuizPage));
        Routing.RegisterRoute(nameof(MyProfilePage), typeof(MyProfilePage));
        Routing.RegisterRoute(nameof(SubscriptionPage), typeof(SubscriptionPage));
        Routing.RegisterRoute(nameof(InvitationPage), typeof(InvitationPage));
        Routing.RegisterRoute(nameof(LessonPage), typeof(LessonPage));
        Routing.RegisterRoute(nameof(LessonListPage), typeof(LessonListPage));
        Routing.RegisterRoute(nameof(SettingPage), typeof(SettingPage));
        Routing.RegisterRoute(nameof(LearningItemPage), typeof(LearningItemPage));
        Routing.RegisterRoute(nameof(SrsCalendardPage), typeof(SrsCalendardPage));
        Routing.RegisterRoute(nameof(AppLanguageListPage), typeof(AppLanguageListPage));
        Routing.RegisterRoute(nameof(TargetLanguageListPage), typeof(TargetLanguageListPage));
        Routing.RegisterRoute(nameof(NativeLanguageListPage), typeof(NativeLanguageListPage));
        Routing.RegisterRoute(nameof(RecordingPage), typeof(RecordingPage));
        Routing.RegisterRoute(nameof(ImportLessonPage), typeof(ImportLessonPage));
        Routing.RegisterRoute(nameof(ImportWordPage), typeof(ImportWordPage));
        Routing.RegisterRoute(nameof(FlashcardPage), typeof(FlashcardPage));
        Routing.RegisterRoute(nameof(QuizPage), typeof(QuizPage));
        Routing.RegisterRoute(nameof(YTPlayerPage), typeof(YTPlayerPage));
        Routing.RegisterRoute(nameof(LessonSharePage), typeof(LessonSharePage));
        Routing.RegisterRoute(nameof(ShareToFriendPage), typeof(ShareToFriendPage));
        Routing.RegisterRoute(nameof(MyPublishedPage), typeof(MyPublishedPage));
        Routing.RegisterRoute(nameof(UserNotePage), typeof(UserNotePage));
        Routing.RegisterRoute(nameof(RegisterPage), typeof(RegisterPage));
        Routing.RegisterRoute(nameof(EmailVerifyPage), typeof(EmailVerifyPage));
        Routing.RegisterRoute(nameof(ChangePasswordPage), typeof(ChangePasswordPage));
        Routing.RegisterRoute(nameof(ForgetPasswordPage), typeof(ForgetPasswordPage));
        Routing.RegisterRoute(nameof(LessonItemPronPage), typeof(LessonItemPronPage));
        Routing.RegisterRoute(nameof(LogViewerPage), typeof(LogViewerPage));
        Routing.RegisterRoute(nameof(AudioManagerPage), typeof(AudioManagerPage));
        Routing.RegisterRoute(nameof(GrammarPage), typeof(GrammarPage));
        Routing.RegisterRoute(nameof(MainPage), typeof(MainPage));
        Routing.RegisterRoute(nameof(HistoryPage), typeof(HistoryPage));
        Routing.RegisterRoute(nameof(ExamReviewPage), typeof(ExamReviewPage));
        Routing.RegisterRoute(nameof(CheckItemTablePage), typeof(CheckItemTablePage));


        // Run exactly once per cold start.
        Loaded += async (_, __) =>
        {
            // The flag is static, so a second AppShell instance built in the same process skips
            // the bootstrap jump; SkipBootstrapForThisSession sets the same flag to suppress it
            // before Loaded fires.
            if (_coldBootHandled) return;
            _coldBootHandled = true;

            // Yielding lets the Loaded dispatch finish before navigating, so GoToAsync runs once
            // the Shell has settled rather than inside its own load callback.
            await Task.Yield();

            // The "///" prefix makes this an absolute route, replacing the visible item with the
            // BootstrapPage ShellContent declared in XAML instead of pushing it onto a stack.
            await Shell.Current.GoToAsync("///BootstrapPage");
        };

    }

    /// <summary>
    /// Leaves startup navigation to the one-time Loaded handler.
    /// </summary>
    protected override async void OnAppearing()
    {
        // Startup navigation is deliberately absent here because OnAppearing can fire again
        // whenever the tab page reappears.
        base.OnAppearing();
        // Allow normal routing to proceed
        // Do nothing: Avoid duplicated bootstrap when Tabs Page appears.
    }

    /// <summary>
    /// Marks this Shell session as already booted so later lifecycle triggers do not
    /// replay the same startup logic.
    /// </summary>
    public static void SkipBootstrapForThisSession()
    {
        _coldBootHandled = true;
    }


    /// <summary>
    /// Waits until the current Shell exposes its navigation and current page.
    /// 
    /// Purpose:
    /// - Prevent premature navigation calls before the Shell hierarchy is fully ready.
    /// 
    /// Returns:
    /// - Task: Completes when the current page is available or after a bounded timeout.
    /// </summary>
    private static async Task EnsureNavigationReadyAsync()
    {
        int tries = 0;
        // Polls at most 40 times at 25 ms, about one second, then returns silently even if the
        // Shell is still not ready; callers must tolerate a null CurrentPage.
        while ((Current?.Navigation == null || Current.CurrentPage == null) && tries < 40)
        {
            await Task.Delay(25);
            tries++;
        }
    }

    /// <summary>
    /// Startup-only readiness: wait until Shell element exists in the visual tree
    /// and its CurrentItem/CurrentPage have been computed.
    /// </summary>
    private static async Task EnsureShellReadyAsync()
    {
        // Round-trips through the main thread so the checks below start after any pending UI work
        // queued ahead of this call.
        await MainThread.InvokeOnMainThreadAsync(() => Task.CompletedTask);
        await Task.Yield();//Task.Yield() yields the current synchronous call-chain back to the main loop without waiting for a real timer or I/O completion.

        // Up to 80 polls at 25 ms gives roughly a two-second budget; unlike
        // EnsureNavigationReadyAsync, running out throws instead of returning.
        for (var i = 0; i < 80; i++)
        {
            var shell = Shell.Current;
            // A Handler is also required here, since a Shell with Navigation and CurrentPage set
            // can still lack its platform view at startup.
            if (shell is not null && shell.Handler is not null && shell.Navigation is not null && shell.CurrentPage is not null)
                return;

            await Task.Delay(25);
        }
        throw new InvalidOperationException("Shell is not ready (Handler/Navigation not initialized).");
    }

    /// <summary>
    /// Shell navigation hook.
    /// 
    /// Purpose:
    /// - Reads the target location when the active shell item changes.
    /// </summary>
    private async void OnShellNavigating(object? sender, ShellNavigatingEventArgs e)
    {
        // Only switches between shell items such as tabs are inspected; pushes, pops and GoToAsync
        // within the same item return here.
        if (e.Source != ShellNavigationSource.ShellItemChanged)
            return;

        var target = e.Target.Location.OriginalString;

    }
}
