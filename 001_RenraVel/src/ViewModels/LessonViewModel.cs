/*
 * Backs a lesson list page and its header. For a logged-in user, the constructor starts a check
 * that the app, target and native languages are set and sends the user to a setup page if one is
 * missing. LoadAsync first refreshes the header (credit balance, identity text, the admin and
 * register/logout labels). When a route is given, it remembers that route, can load a parent
 * course and its cover image, chooses which menu items show for the route's scope, and fetches
 * lessons into _allLessons. Every display of the list goes through ApplyFilters, which narrows
 * _allLessons by the two like filters and rebuilds Lessons on the main thread. Commands either
 * navigate through Shell or change a lesson through the local service and update the lists.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Api;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using RenraVel.Views;
using System.Collections.ObjectModel;
using System.Windows.Input;

namespace RenraVel.ViewModels
{
    public partial class LessonViewModel : ObservableObject
    {
        private readonly ISyncService _syncService;
        private readonly IAppNavigator _navigator;
        private readonly IUserLanguageRepository _userLanguageRepo;
        private readonly IUserCreditApiClient _creditApi;
        private readonly ILessonApiClient _lessonApi;
        /// <summary>
        /// Loads lesson lists and course records, and handles library links, deletion and
        /// visibility changes.
        /// </summary>
        private readonly ILessonLocalService _lessonService;
        private readonly ILessonShareLocalService _lessonShareService;

        /// <summary>
        /// Credit balance, taken from the Data of the credit API result on every LoadAsync.
        /// </summary>
        [ObservableProperty]
        private int balance;

        [ObservableProperty]
        private string webMode;

        /// <summary>
        /// LoadAsync takes the loading scope from the route through Common.GetScope, not from this
        /// property.
        /// </summary>
        [ObservableProperty]
        private LessonScope scope = LessonScope.Authored;

        /// <summary>
        /// The five menu flags start true and are overwritten by LoadAsync for each recognised
        /// scope.
        /// </summary>
        [ObservableProperty]
        private bool hasAddMenu = true;

        [ObservableProperty]
        private bool hasRemoveMenu = true;

        [ObservableProperty]
        private bool hasSharingMenu = true;

        [ObservableProperty]
        private bool hasArchiveMenu = true;

        [ObservableProperty]
        private bool hasDeleteMenu = true;

        /// <summary>
        /// Holds the identity status followed by "(userId/displayName)" for non-guests, and is set
        /// only while logged in.
        /// </summary>
        [ObservableProperty]
        private string identidyStatus = "";

        [ObservableProperty]
        private string administration = "";

        [ObservableProperty]
        private string regOrLogout = "";

        /// <summary>
        /// Last non-null route passed to LoadAsync; the parameterless load command reloads with it
        /// and with no course uid.
        /// </summary>
        private string _route;

        [ObservableProperty]
        private string imageUrl;

        [ObservableProperty]
        private LessonWrapper course;

        [ObservableProperty]
        private bool showHint;

        /// <summary>
        /// The empty first entry means no level filter; the constructor fills the list again with
        /// the same seven entries for a logged-in user.
        /// </summary>
        public ObservableCollection<string> LevelList { get; } = new(["", "A1", "A2", "B1", "B2", "C1", "C2"]);

        [ObservableProperty]
        private string selectedLevel = string.Empty;

        [ObservableProperty]
        private string keyword = string.Empty;

        /// <summary>
        /// Like filters on their own do nothing; ApplyLikeFilter acts only when exactly one of the
        /// two is on.
        /// </summary>
        [ObservableProperty]
        private bool filterLikeGray;

        [ObservableProperty]
        private bool filterLikeRed;

        /// <summary>
        /// Column count for the lesson grid, set by UpdateSpan.
        /// </summary>
        public int CurrentSpan { get; set; } = 2;

        /// <summary>
        /// Unfiltered result of the last load; Lessons is always rebuilt from this, so removals
        /// must touch both.
        /// </summary>
        private List<LessonWrapper> _allLessons = [];

        /// <summary>
        /// Replaced as a whole instead of edited, which is why a property change is raised by hand.
        /// </summary>
        public ObservableCollection<LessonWrapper> Lessons { get; set; } = new ObservableCollection<LessonWrapper>();

        /// <summary>
        /// Setting a non-null value opens that lesson through OnSelectedLessonChanged.
        /// </summary>
        [ObservableProperty]
        private LessonWrapper selectedLesson;

        public LessonViewModel(ISyncService syncService, IAppNavigator navigator, IUserLanguageRepository userLanguageRepo, IUserCreditApiClient creditApi, ILessonApiClient lessonApi, ILessonLocalService lessonService, ILessonShareLocalService lessonShareService)
        {
            _navigator = navigator;
            _userLanguageRepo = userLanguageRepo;
            _syncService = syncService;
            _creditApi = creditApi;
            _lessonApi = lessonApi;
            _lessonService = lessonService;
            _lessonShareService = lessonShareService;

            // 未登入時不要做需要登入後才能存取的操作
            if (!UserSession.Instance.IsLoggedIn)
                return;

            // Not awaited: the constructor returns first, and any redirect to a setup page happens
            // once the checks complete.
            CheckLanguages(UserSession.Instance.UserId);

            // Assigning these runs the change handlers, which write the same values back to
            // settings and skip filtering while _allLessons is still empty.
            this.FilterLikeGray = AppSettings.FilterLikeGray;
            this.FilterLikeRed = AppSettings.FilterLikeRed;

            LevelList.Clear();
            LevelList.Add("");
            LevelList.Add("A1");
            LevelList.Add("A2");
            LevelList.Add("B1");
            LevelList.Add("B2");
            LevelList.Add("C1");
            LevelList.Add("C2");
        }

        /// <summary>
        /// Checks in order: app language, then target languages, then native languages. The first
        /// missing one opens its selection page and the later checks don't run. For example, with
        /// no app language the repository is never queried.
        /// </summary>
        private async Task CheckLanguages(string userId)
        {
            if (string.IsNullOrWhiteSpace(AppSettings.AppLanguage))
            {
                await _navigator.GoToAsync("/AppLanguageListPage", false);
                return;
            }

            var targets = await _userLanguageRepo.GetMyTargetsAsync(userId, true);
            if (targets.Count == 0)
            {
                await _navigator.GoToAsync("/TargetLanguageListPage", false);
                return;
            }

            var natives = await _userLanguageRepo.GetMyNativesAsync(userId, true);
            if (natives.Count == 0)
            {
                await _navigator.GoToAsync("/NativeLanguageListPage", false);
            }
        }

        /// <summary>
        /// These navigation commands don't pass their token to GoToAsync.
        /// </summary>
        [RelayCommand]
        public async Task GoMyProfileAsync(CancellationToken ct = default)
        {
            await Shell.Current.GoToAsync("/MyProfilePage");
        }

        [RelayCommand]
        public async Task GoAdminAsync(CancellationToken ct = default)
        {
            // Non-admins get no navigation, even though the command still runs.
            if (!UserSession.Instance.IsAdmin)
                return;
            await Shell.Current.GoToAsync("/MembersPage");
        }


        [RelayCommand]
        public async Task GoSettingPageAsync(CancellationToken ct = default)
        {
            await Shell.Current.GoToAsync("/SettingPage");
        }

        [RelayCommand]
        public async Task GoSubscriptionPageAsync(CancellationToken ct = default)
        {
            await Shell.Current.GoToAsync("/SubscriptionPage");
        }

        [RelayCommand]
        public async Task GoInvitationPageAsync(CancellationToken ct = default)
        {
            await Shell.Current.GoToAsync("/InvitationPage");
        }

        /// <summary>
        /// One command sits behind the register/logout item. Guests go to registration and everyone
        /// else is logged out, matching the RegOrLogout label.
        /// </summary>
        [RelayCommand]
        public async Task GoPageAsync(CancellationToken ct = default)
        {
            if (UserSession.Instance.IsGuest)
                await Shell.Current.GoToAsync("/RegisterPage");
            else
                await LogoutAsync();
        }

        /// <summary>
        /// Stored tokens are cleared before the shell is told to skip its bootstrap for this
        /// session, then the login page is shown.
        /// </summary>
        private static async Task LogoutAsync()
        {
            await TokenStore.ClearAsync();
            AppShell.SkipBootstrapForThisSession();

            await Shell.Current.GoToAsync("/LoginPage");
        }

        [RelayCommand]
        public async Task LoadAsync(CancellationToken ct = default)
        {
            await LoadAsync(_route, null, ct);
        }

        /// <summary>
        /// Header values refresh on every call. The route-dependent work (menus, course, list) runs
        /// only when route is non-null.
        /// </summary>
        public async Task LoadAsync(string route, string courseUid, CancellationToken ct = default)
        {
            var userId = UserSession.Instance.UserId;

            this.WebMode = UserSession.Instance.WebMode.ToString();

            // Fetched before the route check, so a call with a null route still updates the
            // balance.
            var balanceResult = await _creditApi.GetBalanceAsync(userId, ct);
            this.Balance = balanceResult.Data;

            // For example, user "u1" named "Ann" gives the suffix "(u1/Ann)"; guests get an empty
            // suffix.
            string s = !UserSession.Instance.IsGuest ? $"({userId}/{UserSession.Instance.DisplayName})" : "";
            if (UserSession.Instance.IsLoggedIn)
                IdentidyStatus = UserSession.Instance.IdentityStatus + s;

            Administration = UserSession.Instance.IsAdmin ? "管理" : "";
            RegOrLogout = !UserSession.Instance.IsGuest ? "登出" : "註冊";

            // A null route is a header-only refresh: _route, the menus and both lists stay as they
            // were.
            if (route is null)
                return;

            _route = route;

            // With a course uid, the course is looked up in the native language and its cover
            // image is chosen.
            if (!string.IsNullOrEmpty(courseUid))
            {
                Course = await _lessonService.GetByCourseUidAsync(courseUid, AppSettings.LangNative, ct);

                var videoId = Course.VideoId;

                // The title check ignores case and a null title fails it. A title without the text
                // falls back to the YouTube thumbnail of VideoId, then to a default image.
                if (Course.LessonTitle?.Contains("Step-By-Step", StringComparison.OrdinalIgnoreCase) == true)
                    ImageUrl = "https://media.example/images/SBS.jpg";
                else if (!string.IsNullOrEmpty(videoId))
                    ImageUrl = "https://img.youtube.com/vi/" + videoId + "/hqdefault.jpg";
                else
                    ImageUrl = "https://media.example/Images/zalrator.jpg";
            }

            // Mixed shows only Remove. Authored and Published show only Add. Official shows
            // everything except Remove. Any other scope keeps the previous flags.
            LessonScope scope = Common.GetScope(route);
            switch (scope)
            {
                case LessonScope.Mixed:
                    this.HasAddMenu = false;
                    this.HasRemoveMenu = true;
                    this.HasSharingMenu = false;
                    this.HasArchiveMenu = false;
                    this.HasDeleteMenu = false;
                    break;
                case LessonScope.Authored:
                    this.HasAddMenu = true;
                    this.HasRemoveMenu = false;
                    this.HasSharingMenu = false;
                    this.HasArchiveMenu = false;
                    this.HasDeleteMenu = false;
                    break;
                case LessonScope.Official:
                    this.HasAddMenu = true;
                    this.HasRemoveMenu = false;
                    this.HasSharingMenu = true;
                    this.HasArchiveMenu = true;
                    this.HasDeleteMenu = true;
                    break;
                case LessonScope.Published:
                    this.HasAddMenu = true;
                    this.HasRemoveMenu = false;
                    this.HasSharingMenu = false;
                    this.HasArchiveMenu = false;
                    this.HasDeleteMenu = false;
                    break;
            }

            try
            {
                string? langT = AppSettings.LangTarget;
                string? langN = AppSettings.LangNative;

                // The callback queries again with the same user, scope, course and languages but
                // reads SelectedLevel and Keyword as they are when it runs, then reapplies the
                // filters. When it is invoked is up to the service.
                _allLessons = await _lessonService.GetListAsync(userId, scope, SelectedLevel, courseUid, Keyword, langT, langN, async () =>
                {
                    _allLessons = await _lessonService.GetListAsync(userId, scope, SelectedLevel, courseUid, Keyword, langT, langN, default);
                    ApplyFilters();
                }, default);

                ApplyFilters();
            }
            catch (Exception ex)
            {
                // Only failures of the list load become an alert. Errors from the balance or
                // course lookups propagate to the caller.
                await Shell.Current.DisplayAlert("Alert", ex.Message, "OK");
            }
        }

        private async Task RefreshListAsync(IEnumerable<LessonWrapper> list)
        {
            // The filtered source is lazy, so Count() enumerates it here and the collection
            // constructor enumerates it again later on the main thread.
            this.ShowHint = list.Count() == 0;

            MainThread.BeginInvokeOnMainThread(() =>
            {
                Lessons = new ObservableCollection<LessonWrapper>(list);
                OnPropertyChanged(nameof(Lessons));
            });
        }

        /// <summary>
        /// Equal flags return everything. Red alone keeps liked lessons and gray alone keeps
        /// unliked ones; for example, red on and gray off keeps only IsLikedByCurrentUser items.
        /// </summary>
        private IEnumerable<LessonWrapper> ApplyLikeFilter(IEnumerable<LessonWrapper> source)
        {
            if (FilterLikeRed == FilterLikeGray)
                return source;

            if (!FilterLikeRed)
                return source.Where(x => !x.IsLikedByCurrentUser);
            return source.Where(x => x.IsLikedByCurrentUser);
        }

        // 每次改 UI filter 或資料回來時都走這裡
        private void ApplyFilters()
        {
            IEnumerable<LessonWrapper> filtered = _allLessons;

            filtered = ApplyLikeFilter(filtered);

            // Not awaited, because the list replacement is queued on the main thread anyway.
            RefreshListAsync(filtered);
        }

        [RelayCommand]
        public async Task ImportLessonAsync()
        {
            // Resolved from the app's service provider, and ClearContent resets it before the
            // import page is pushed.
            var vm = App._serviceProvider.GetRequiredService<ImportLessonViewModel>();
            vm.ClearContent();

            var page = new ImportLessonPage(vm);
            await Shell.Current.Navigation.PushAsync(page);
        }

        [RelayCommand]
        public async Task ImportYTSubtitleAsync()
        {
            var vm = App._serviceProvider.GetRequiredService<ImportYTSubtitleViewModel>();

            var page = new ImportYTSubtitlePage(vm);
            await Shell.Current.Navigation.PushAsync(page);
        }

        [RelayCommand]
        public async Task SetNoteAsync(LessonWrapper lesson)
        {
            if (lesson == null)
                return;

            var lessonUid = lesson.LessonUid;

            // The note page gets the lesson uid as both SourceUid and LessonUid, with SourceTable
            // set to Lesson.
            await Shell.Current.GoToAsync(
                $"{nameof(UserNotePage)}?SourceTable=Lesson&SourceUid={lessonUid}&LessonUid={lessonUid}");
        }

        [RelayCommand]
        public async Task AddToMyLibraryAsync(LessonWrapper lesson, CancellationToken ct = default)
        {
            if (lesson == null)
                return;

            string? userId = UserSession.Instance.UserId;
            // Only the stored link changes; the lists shown here stay as they are.
            await _lessonService.AddToMyLibraryAsync(userId, lesson.LessonUid, ct);
        }

        [RelayCommand]
        public async Task RemoveLessonLinkAsync(LessonWrapper lesson, CancellationToken ct = default)
        {
            // Nothing changes unless the user confirms.
            bool confirm = await Shell.Current.DisplayAlert("確認", "是否移除 " + lesson.LessonTitle + " 的聯結?", "是", "否");
            if (!confirm)
                return;

            string? userId = UserSession.Instance.UserId;
            await _lessonService.RemoveLessonLinkAsync(userId, lesson.LessonUid, ct);
            // The item is removed from _allLessons too, so changing a like filter does not bring it
            // back.
            _allLessons.Remove(lesson);
            Lessons.Remove(lesson);
        }

        [RelayCommand]
        public async Task ShareLessonAsync(LessonWrapper lesson, CancellationToken ct = default)
        {
            // A null lesson or an empty uid leaves the page unchanged.
            var lessonUid = lesson?.LessonUid;
            if (string.IsNullOrEmpty(lessonUid))
                return;

            await Shell.Current.GoToAsync($"LessonSharePage?id={lessonUid}");
        }

        [RelayCommand]
        public async Task DeleteLessonAsync(LessonWrapper lesson)
        {
            if (lesson == null)
                return;

            bool confirm = await Shell.Current.DisplayAlert("確認", "是否刪除 " + lesson.LessonTitle + " ?", "是", "否");
            if (!confirm)
                return;

            // Deleted in storage first. It is then removed from both lists, so a later filter
            // change can't show it again.
            await _lessonService.DeleteAsync(UserSession.Instance.UserId, lesson.LessonUid);
            _allLessons.Remove(lesson);
            Lessons.Remove(lesson);
        }

        /// <summary>
        /// Archiving keeps the lesson but takes it off the shared lists: it becomes private (the
        /// sharing page can make it public again).
        /// </summary>
        [RelayCommand]
        public async Task ArchiveLessonAsync(LessonWrapper lesson)
        {
            if (lesson == null)
                return;

            // Visibility is set to Private through the local service, and the lesson leaves the
            // visible list.
            await _lessonService.UpdateVisibilityAsync(lesson.LessonUid, VisibilityLevel.Private);
            Lessons.Remove(lesson);
        }

        #region Actions
        [RelayCommand]
        private async Task OpenDetailAsync(string userId)
        {
        }

        /// <summary>
        /// Sends the toggle to the server and copies the returned like state and count onto the
        /// wrapper.
        /// </summary>
        [RelayCommand]
        private async Task ToggleLikeAsync(LessonWrapper wrapper)
        {
            if (wrapper is null) return;

            try
            {
                var result = await _lessonApi.ToggleLikeAsync(wrapper.LessonUid);
                wrapper.IsLikedByCurrentUser = result.IsLikedByCurrentUser;
                wrapper.LikeCount = result.LikeCount;

                // When the toggled wrapper is the course header, Course is re-announced so its
                // bindings read the new like values.
                if (ReferenceEquals(wrapper, Course))
                    OnPropertyChanged(nameof(Course));
            }
            catch (Exception)
            {
            }
        }
        #endregion

        /// <summary>
        /// About one column per 250 units of width, with one column below 360. For example, 800
        /// gives floor(3.2) = 3, 400 gives floor(1.6) = 1, and 300 gives 1 because of the minimum
        /// rule.
        /// </summary>
        public void UpdateSpan(double width, double height)
        {
            int span = (int)Math.Floor(width / 250);
            if (width < 360)
                CurrentSpan = 1;
            else
                CurrentSpan = span;

            OnPropertyChanged(nameof(CurrentSpan));
        }

        // 當 FilterLikeGray 改變時自動觸發
        partial void OnFilterLikeGrayChanged(bool value)
        {
            // Saved before the empty check, so the choice persists even before any list has
            // loaded.
            AppSettings.FilterLikeGray = value;

            // Nothing to filter before the first load; the load applies the filters itself.
            if (_allLessons.Count == 0)
                return;

            ApplyFilters();
        }

        // 當 FilterLikeRed 改變時自動觸發
        partial void OnFilterLikeRedChanged(bool value)
        {
            AppSettings.FilterLikeRed = value;

            if (_allLessons.Count == 0)
                return;

            ApplyFilters();
        }

        [RelayCommand]
        private async Task LessonSelectedAsync(LessonWrapper lesson)
        {
            await GoPage(lesson);
        }

        /// <summary>
        /// Builds a new Command on each read; it and LessonSelectedCommand both lead to GoPage.
        /// </summary>
        public ICommand OpenLessonCommand => new Command<LessonWrapper>(async (lesson) =>
        {
            await GoPage(lesson);
        });

        // 當 SelectedLesson 改變時自動觸發
        partial void OnSelectedLessonChanged(LessonWrapper value)
        {
            // Clearing the selection does nothing, so the view can reset it without triggering
            // navigation.
            if (value == null)
            {
                return;
            }

            // The async command is started without waiting for it to finish.
            LessonSelectedCommand.Execute(value);
        }

        /// <summary>
        /// Courses open their lesson list by uid. Letter, Phoneme and Phonics open the
        /// pronunciation page, always in one pane. Other types use the two-pane host only when
        /// TwoPanesMode is on and VideoId is set. For example, a Phonics lesson with a video still
        /// opens LessonItemPronPage.
        /// </summary>
        private async Task GoPage(LessonWrapper lesson)
        {
            if (lesson == null)
                return;

            bool twoPanesMode = AppSettings.TwoPanesMode;

            if (lesson.LessonType == LessonType.Course)
                await Shell.Current.GoToAsync($"/LessonListPage?CourseUid={lesson.LessonUid}", true);
            else
            {
                string page = "/LessonItemPage";
                switch (lesson.LessonType)
                {
                    case LessonType.Letter:
                    case LessonType.Phoneme:
                    case LessonType.Phonics:
                        page = "/LessonItemPronPage";
                        twoPanesMode = false;
                        break;
                    default:
                        page = "/LessonItemPage";
                        break;
                }

                if (!twoPanesMode || string.IsNullOrEmpty(lesson.VideoId))
                    await Shell.Current.GoToAsync(page, true, new Dictionary<string, object>
                    {
                        ["CurrentLesson"] = lesson
                    });
                else
                    await Shell.Current.GoToAsync("TabletHostPage", true, new Dictionary<string, object>
                    {
                        ["CurrentLesson"] = lesson
                    });
            }
        }
    }
}
