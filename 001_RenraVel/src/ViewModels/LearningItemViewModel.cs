/*
 * Drives a learning-book page: it finds the current book, loads that book's items, wraps each one
 * with its lesson entity and word details, and exposes commands for speech playback, flashcards,
 * quizzes, archiving, navigation and spaced-repetition settings. The constructor starts Initialize
 * without awaiting it. Initialize reads voices and settings, picks the book uid and calls
 * LoadItemsAsync, which passes cached rows and later remote rows to RefreshListAsync. Play-all
 * state is shared through _selectedIndex, _playAllCts and IsPlaying, which TogglePlayAllAsync,
 * RunPlayAllAsync, StopPlayAll and OnSelectedItemChanged all read and change. Which books hold
 * each item is cached in _itemBookCache, and ToggleArchive edits those cached sets in place.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Extensions;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.ObjectModel;
using System.Text.Json;
using Zalrator.Domain;

#nullable disable
namespace RenraVel.ViewModels
{
    public partial class LearningItemViewModel : ObservableObject
    {

        public async Task<List<LearningBook>> GetBooksAsync()
        {
            // The first result is kept until the page appears again (Initialize), so books added in
            // the book popup show in the item menus.
            return _cachedBooks ?? (_cachedBooks = await _learningBookService.GetListAsync(UserSession.Instance.UserId, AppSettings.LangTarget));
        }

        public List<string> LearningTypeOptions { get; } = new List<string>
        {
            "課文生字",
            "課文片語",
            "課文句子",
            "單字",
            "片語",
            "例句"
        };
        /// <summary>
        /// Number of grid columns, starting at 2. It is a plain property, so UpdateSpan raises the
        /// change notification itself.
        /// </summary>
        public int CurrentSpan { get; set; } = 2;
        public ObservableCollection<LearningItemWrapper> LearningItems { get; set; } = new();

        /// <summary>
        /// Set by SetCurrentLesson when a selected row comes from a LessonItem. GoLessonAsync does
        /// nothing while this is null.
        /// </summary>
        private LessonWrapper _currentLesson;
        private readonly LearningBookViewModel _vm;
        private readonly ILessonLocalService _lessonService;
        private readonly ISrsQuizSummaryService _srsQuizSummaryService;
        private readonly ILearningBookLocalService _learningBookService;
        private readonly ILearningItemLocalService _learningItemService;
        private readonly ILessonItemLocalService _lessonItemService;
        private readonly IWordService _wordService;
        private readonly TTSService _ttsService;
        private readonly AIGrammarResponsesService _grammarService;
        private readonly ISrsStateLocalService _srsService;
        private readonly IQuizService _quizService;
        private readonly IQuizQuestionService _questionService;
        private readonly IStudyRunCoordinator _studyRunCoordinator;
        private readonly IStudyNavigator _studyNavigator;
        private readonly ISrsSettingLocalService _srsSettingService;

        /// <summary>
        /// Provider and voices are captured in Initialize. Settings changed later only take effect
        /// after the next Initialize. The provider is lower-cased so the "google" checks in
        /// RunPlayAllAsync match any casing.
        /// </summary>
        private string _targetVoice;
        private string _nativeVoice;
        private string _ttsProvider;
        private bool _loop;

        [ObservablePropertyAttribute]
        private string _lessonTitle;

        [ObservablePropertyAttribute]
        private SrsSetting currentSetting;

        [ObservablePropertyAttribute]
        private string title;

        [ObservablePropertyAttribute]
        private string lbUid;

        [ObservablePropertyAttribute]
        private string totalDue;

        [ObservablePropertyAttribute]
        private string dueWord;

        [ObservablePropertyAttribute]
        private string duePhrase;

        [ObservablePropertyAttribute]
        private SrsQuizSummaryDto sumDto;

        public List<string> RoundChoices { get; } = new() { "Minute", "Hour", "Day" };

        /// <summary>
        /// Holds the most recent play-all loop started by TogglePlayAllAsync.
        /// </summary>
        private Task _playAllTask;

        /// <summary>Currently highlighted row.</summary>
        [ObservablePropertyAttribute]
        private LearningItemWrapper selectedItem;

        [ObservablePropertyAttribute]
        private bool isBusy;

        /// <summary>
        /// A new source is created for each play-all run. Its token identifies that run, so
        /// RunPlayAllAsync resets shared state only while the run still owns this field.
        /// </summary>
        private CancellationTokenSource _playAllCts;

        /// <summary>True while play-all loop is running.</summary>
        [ObservablePropertyAttribute]
        private bool isPlaying;

        [ObservablePropertyAttribute]
        private string userId;

        /// <summary>
        /// Book dropdown source.
        /// </summary>
        public ObservableCollection<LearningBook> LearningBooks { get; } = new();

        private List<LearningBook> _cachedBooks;
        /// <summary>
        /// Maps a (source type, source id) pair, compared ordinally, to the uids of the books the
        /// item is active in. ToggleArchive changes these sets in place so later lookups skip the
        /// service. Initialize does not clear it, unlike _cachedBooks.
        /// </summary>
        private readonly Dictionary<(string type, string sourceId), HashSet<string>> _itemBookCache = new(StringTupleComparer.Ordinal);

        public LearningItemViewModel
        (
            LearningBookViewModel vm,

            ILessonLocalService lessonService,
            ISrsQuizSummaryService srsQuizSummaryService,
            ILearningBookLocalService learningBookService,
            ILearningItemLocalService learningItemService,
            ILessonItemLocalService lessonItemService,
            IWordService wordService,
            TTSService ttsService,
            ISrsStateLocalService srsService,
            IQuizService quizService,
            IQuizQuestionService questionService,
            IStudyRunCoordinator studyRunCoordinator,
            IStudyNavigator studyNavigator,
            ISrsSettingLocalService srsSettingService

        )
        {
            _vm = vm;
            // Without a signed-in user, only _vm is assigned and Initialize is never started.
            // Every service field then stays null, so the other members depend on the view model
            // being built after sign-in.
            if (!UserSession.Instance.IsLoggedIn) return;
            _studyRunCoordinator = studyRunCoordinator;
            _studyNavigator = studyNavigator;
            _srsQuizSummaryService = srsQuizSummaryService;
            _lessonService = lessonService;
            _learningBookService = learningBookService;
            _learningItemService = learningItemService;
            _lessonItemService = lessonItemService;
            _wordService = wordService;
            _ttsService = ttsService;
            _srsService = srsService;
            _quizService = quizService;
            _questionService = questionService;
            _srsSettingService = srsSettingService;
            userId = UserSession.Instance.UserId;
            // Not awaited, so the constructor returns while loading is still running and
            // LearningItems fills in later.
            Initialize();

        }


        public async Task Initialize()
        {
            // The view model outlives a sign-out; the books and items are the signed-in user's.
            UserId = UserSession.Instance.UserId;
            _cachedBooks = null;
            _ttsProvider = AppSettings.TtsProvider.ToLower();
            _loop = AppSettings.Loop;

            // Fallback voices for the target and native languages. RunPlayAllAsync uses them when
            // an item carries no voice of its own.
            _targetVoice = VoiceHelper.GetVoiceByLanguage(_ttsProvider, AppSettings.LangTarget).Value;
            _nativeVoice = VoiceHelper.GetVoiceByLanguage(_ttsProvider, AppSettings.LangNative).Value;
            var (setting, _ /*wasCreated*/) = await _srsSettingService.GetAsync(UserSession.Instance.UserId);
            CurrentSetting = setting;

            // The book uid is resolved in order: a stored current book wins; otherwise the first
            // listed book is used and saved as current. An empty string means the user has no
            // books.
            string uid = "";
            if (!string.IsNullOrEmpty(AppSettings.CurrentLearningBookUid))
            {
                uid = AppSettings.CurrentLearningBookUid;
            }
            else
            {
                var books = await _learningBookService.GetListAsync(userId, AppSettings.LangTarget);
                if (books.Count > 0)
                {
                    uid = books[0].LBUid;
                    AppSettings.CurrentLearningBookUid = uid;
                }
            }
            if (uid != "")
            {
                // At this point AppSettings.CurrentLearningBookUid equals uid in both branches
                // above.
                await LoadItemsAsync(AppSettings.CurrentLearningBookUid);
                var sumDto = await _srsQuizSummaryService.GetBookSummaryAsync(userId, uid);
                SumDto = sumDto;
            }
            else
            {
                // With no book, only Title changes to a fixed message; LearningItems and SumDto
                // keep their earlier values.
                Title = "請按📚建立新的學習簿";
            }

        }

        [RelayCommand]
        public async Task PopupAsync()
        {
            // The popup shares _vm, so after it closes _vm.CurrentLBUid holds that view model's
            // current book.
            var popup = new LearningBookPopup(_vm);

            // Убеждаемся, что список книг загружен, пока всплывающее окно создается и измеряется
            await _vm.LoadAsync();

            //  попап из текущей страницы
            var result = await Application.Current.MainPage.ShowPopupAsync(popup);
            // A null result or a tap outside the popup leaves the list as it is. Any other close
            // reloads the items for _vm.CurrentLBUid.
            if (result is not null)
            {
                var r = result as IPopupResult;
                if (r.WasDismissedByTappingOutsideOfPopup)
                {
                    return;
                }
                else
                {
                    await LoadItemsAsync(_vm.CurrentLBUid);
                }
            }

        }

        /// <summary>
        /// Cache-first lookup. The source type is always "LessonItem". The first call for a source
        /// id asks the service, filtered by user and target language, and stores the set. Later
        /// calls return that same set instance, so a caller that changes it also changes the cache.
        /// For example, two calls for one SourceId make a single service query.
        /// </summary>
        public async Task<HashSet<string>> GetBookIdsForItemAsync(LearningItemWrapper item, CancellationToken ct = default)
        {
            var type = "LessonItem";
            var key = (type, item.SourceId);

            if (_itemBookCache.TryGetValue(key, out var set))
                return set;

            var fresh =
                await _learningItemService.GetActiveBookIdsForItemAsync(
                    UserSession.Instance.UserId, AppSettings.LangTarget, type, item.SourceId, ct);
            _itemBookCache[key] = fresh;
            return fresh;
        }

        [RelayCommand]
        private async Task ToggleArchive(ToggleParamOfLearningItem p, CancellationToken ct = default)
        {
            // CurrentlyIn true archives the item in this book and removes the book uid from the
            // cached set; false unarchives it and adds the uid.
            var bookUid = p.Book.LBUid;
            var sourceId = p.Item.SourceId;
            var itemUid = p.Item.Item.LearningItemUid;

            // The set is fetched before the service call so the cache entry exists. It is edited
            // only after SetArchivedAsync returns, so a thrown call leaves the cache unchanged.
            var set = await GetBookIdsForItemAsync(p.Item, ct);
            await _learningItemService.SetArchivedAsync(bookUid, itemUid, p.CurrentlyIn, ct);
            if (p.CurrentlyIn) set.Remove(bookUid); else set.Add(bookUid);

            // UI update back on main thread (optional)
            MainThread.BeginInvokeOnMainThread(() =>
            {
                // The flag is set on both the entity and its wrapper so the two agree.
                p.Item.Item.IsArchived = p.CurrentlyIn;
                p.Item.IsArchived = p.CurrentlyIn;
            });
        }
        [RelayCommand]
        private async Task PlayTTS(string text)
        {
            // Speaks free text with the default target voice from Initialize. Null goes where
            // RunPlayAllAsync passes a lesson uid.
            await _ttsService.PlayTextAsync(null, _ttsProvider, text, _targetVoice);
        }

        [RelayCommand]
        private async Task AddAIGrammar(LearningItemWrapper wrapper)
        {
            var text = wrapper.DisplayTarget;
        }

        [RelayCommand]
        private async Task FlashcardAsync()
        {
            // With no rows, nothing happens. Otherwise the rows' source ids are sent as a JSON
            // array, e.g. ["a","b"].
            if (LearningItems.Count == 0) return;
            var idList = LearningItems.Select(i => i.Item.SourceId).ToList();
            string serialized = JsonSerializer.Serialize(idList);
            
            // The flashcard view model comes from the app's service container. ResetSource is
            // awaited before the push, so the page opens with its source already set.
            var vm = App._serviceProvider.GetRequiredService<FlashcardViewModel>();
            vm.SerializedIds = serialized;
            var page = new FlashcardPage(vm);
            
            await vm.ResetSource(
                FlashcardSourceType.MyLearningBook,
                LbUid);
            await Shell.Current.Navigation.PushAsync(page);
        }

        [RelayCommand]
        private async Task QuizAsync(CancellationToken ct = default)
        {
            // An empty list shows an alert instead of starting a run.
            if (LearningItems.Count == 0)
            {
                await Shell.Current.DisplayAlertAsync("Info", "目前沒有可測驗項目!", "OK");
                return;
            }

            var userId = UserSession.Instance.UserId;
            // The run must be started before GetCurrent is read, because the navigator opens
            // whatever step the coordinator reports as current.
            await _studyRunCoordinator.StartForLearningBookAsync(userId, LbUid, AppSettings.LangNative, ct);
            await _studyNavigator.GoToAsync(_studyRunCoordinator.GetCurrent(), ct);
        }

        [RelayCommand]
        private async Task GoLessonAsync()
        {
            if (_currentLesson == null) return;
            await GoPage(_currentLesson);
        }

        private async Task GoPage(LessonWrapper lesson)
        {
            if (lesson == null) return;
            // Course lessons open the lesson list filtered by course uid. The pronunciation-family
            // types open the pronunciation page and force single-pane mode. The tablet host page
            // is used only when two-pane mode is still on and the lesson has a VideoId. For
            // example, a Letter lesson with a video on a tablet still goes to /LessonItemPronPage.
            bool tabletMode = AppSettings.TwoPanesMode;
            if (lesson.LessonType == LessonType.Course)
            {
                await Shell.Current
                    .GoToAsync($"/LessonListPage?CourseUid={lesson.LessonUid}", true);
            }
            else
            {
                // ---------- choose target & determine mode ----------
                string route = "/LessonItemPage";

                switch (lesson.LessonType)
                {
                    case LessonType.Pronunciation:
                    case LessonType.Letter:
                    case LessonType.Phoneme:
                    case LessonType.Phonics:
                        route = "/LessonItemPronPage";
                        tabletMode = false;
                        break;
                    default:
                        route = "/LessonItemPage";
                        break;
                }
                // ---------- navigate ----------
                if (!tabletMode || string.IsNullOrEmpty(lesson.VideoId))
                {
                    // The lesson object itself is passed as the "CurrentLesson" navigation
                    // parameter, not as a query string.
                    await Shell.Current.GoToAsync(route,
                    true,
                    new Dictionary<string, object> { ["CurrentLesson"] = lesson });
                }
                else
                {
                    await Shell.Current.GoToAsync("TabletHostPage",
                true,
                new Dictionary<string, object> { ["CurrentLesson"] = lesson });
                }
            }

        }

        [RelayCommand]
        private async Task GoCalendardAsync()
        {
            // The calendar page receives the current book uid as a query parameter.
            await Shell.Current
                .GoToAsync($"/SrsCalendardPage?LearningBookUid={LbUid}");
        }

        /// <summary>
        /// Raised with a null sender and an empty string after a save or a reset; the view decides
        /// what to show.
        /// </summary>
        public event EventHandler<string> ShowMessageRequested;
        [RelayCommand]
        private async Task SaveSrsSettingAsync()
        {
            await _srsSettingService.UpsertAsync(CurrentSetting);
            ShowMessageRequested?.Invoke(null, ""); // raise event to notify View
        }

        [RelayCommand]
        public async Task SetDefaultSrsSettingAsync()
        {
            // The stored setting is deleted, then read again. Whatever GetAsync returns becomes
            // CurrentSetting.
            await _srsSettingService.DeleteAsync(UserSession.Instance.UserId);
            var (setting, _ /*wasCreated*/) = await _srsSettingService.GetAsync(UserSession.Instance.UserId);
            CurrentSetting = setting;
            // The generated setter raises a change only when the value differs, so this explicit
            // call makes sure bindings refresh even if the same instance comes back.
            OnPropertyChanged(nameof(CurrentSetting));
            ShowMessageRequested?.Invoke(null, ""); // raise event to notify View
        }

        // Update CurrentSetting properties
        public void SetRequestRetention(double value)
        {
            // The setters below change the current setting object in place, which raises no change
            // for CurrentSetting, so each raises it by hand. Nothing is stored until
            // SaveSrsSettingAsync runs.
            CurrentSetting.RequestRetention = value;
            OnPropertyChanged(nameof(CurrentSetting));
        }
        public void SetSameDayMinMinutes(int value)
        {
            CurrentSetting.SameDayMinMinutes = value;
            OnPropertyChanged(nameof(CurrentSetting));
        }
        public void SetMaxReviewCardsPerRound(int value)
        {
            CurrentSetting.MaxReviewCardsPerRound = value;
            OnPropertyChanged(nameof(CurrentSetting));
        }
        public void SetMaxNewCardsPerRound(int value)
        {
            CurrentSetting.MaxNewCardsPerRound = value;
            OnPropertyChanged(nameof(CurrentSetting));
        }
        // ────────────────────────────
        //  Play‑All toggle
        //─────────────────────────────
        [ObservablePropertyAttribute]
        private string playIcon = "▶️";  // ⏸️ when playing

        /// <summary>Call from Leave / page unload to halt immediately.</summary>
        public void StopPlayAll()
        {
            // Does nothing when not playing. Otherwise it cancels the run's token and sets the
            // pointer to -1, so the next start begins at row 0. RunPlayAllAsync's finally block
            // disposes the token source.
            if (!IsPlaying) return;

            _selectedIndex = -1;   // reset pointer
            _playAllCts?.Cancel();
            IsPlaying = false;
            PlayIcon = "▶️";
        }
        /// <summary>
        /// Index of the next row to play, not of the row now playing, because the loop advances it
        /// before speaking. It is volatile because both the play loop and the selection handler
        /// read and write it.
        /// </summary>
        private volatile int _selectedIndex = -1;   // -1 means “no current”

        [RelayCommand]
        private Task TogglePlayAllAsync()
        {
            if (IsPlaying)              // STOP
            {
                StopPlayAll();
                return Task.CompletedTask;
            }

            // START play loop
            _playAllCts = new CancellationTokenSource();
            IsPlaying = true;
            PlayIcon = "⏸️";

            // If pointer is invalid, start at first row
            if (_selectedIndex < 0 || _selectedIndex >= LearningItems.Count)
                _selectedIndex = 0;

            // The loop is not awaited, so the command finishes at once. The toolkit's async
            // command blocks a second execution while one is still running, which would stop the
            // same button from being pressed to stop playback.
            _playAllTask = RunPlayAllAsync(_playAllCts.Token);
            return Task.CompletedTask;
        }
        /// <summary>
        /// Sequentially (auto‑advance) plays the text for every row, 
        /// reusing _ttsService.PlaySingleItemAsync so gap/loop rules are respected.
        /// </summary>
        private async Task RunPlayAllAsync(CancellationToken ct)
        {
            try
            {
                // The token is checked only between rows. The run's token is not passed to
                // PlaySingleItemAsync below.
                while (!ct.IsCancellationRequested)
                {
                    // ── out‑of‑range → wrap first (if Loop) or quit ──
                    if (_selectedIndex < 0 || _selectedIndex >= LearningItems.Count)
                    {
                        // Past the end, with 3 rows and the pointer at 3: if loop is on, the
                        // pointer wraps to 0; if it is off, the loop exits and StopPlayAll ends
                        // the run.
                        if (!_loop) break;        // stop when loop disabled
                        _selectedIndex = 0;
                    }

                    var wrapper = LearningItems[_selectedIndex];
                    // This assignment runs OnSelectedItemChanged while the pointer still equals
                    // this row's index, so the handler writes the same value back. The increment
                    // below then moves to the next row.
                    SelectedItem = wrapper;

                    LessonItem item = null;

                    // advance pointer to the next row
                    _selectedIndex++;

                    // Only word, phrase and sentence rows can be spoken. Any other type leaves
                    // item null and ends the run.
                    switch (wrapper.ItemType)
                    {
                        case LessonItemType.Word: item = wrapper.LessonWord; break;
                        case LessonItemType.Phrase: item = wrapper.LessonPhrase; break;
                        case LessonItemType.Sentence: item = wrapper.LessonSentence; break;
                    }

                    if (item == null) break;      // defensive

                    // An item's own voice takes priority, passed through VoiceHelper.MapToWavenet
                    // when the provider is "google"; otherwise the default voice from Initialize
                    // is used.
                    var tVoice = item.TargetVoice != ""
                                 ? _ttsProvider == "google"
                                   ? VoiceHelper.MapToWavenet(item.TargetVoice)
                                   : item.TargetVoice
                                 : _targetVoice;
                    var nVoice = !string.IsNullOrEmpty(item.NativeVoice)
                                 ? _ttsProvider == "google"
                                   ? VoiceHelper.MapToWavenet(item.NativeVoice)
                                   : item.NativeVoice
                                 : _nativeVoice;

                    // Speed, repeats, pause and native playback are read from AppSettings for each
                    // row, so changes made during a run apply from the next row.
                    await _ttsService.PlaySingleItemAsync(
                        item?.LessonUid,
                        _ttsProvider,
                        item,
                        tVoice,
                        nVoice,
                        AppSettings.Speed,
                        AppSettings.RepeatFirst,
                        AppSettings.PauseMs,
                        AppSettings.PlayNative,
                        AppSettings.RepeatLast,
                        true,
                        default);
                }
                // if loop==false and we ran past the end → clean stop
                if (_playAllCts?.Token == ct) StopPlayAll();
            }
            catch (OperationCanceledException) { /* user hit STOP */ }
            finally
            {
                // Runs on every exit path; IsPlaying, the icon and the token source are reset,
                // even after a cancel, unless a newer run has already taken over.
                if (_playAllCts?.Token == ct)
                {
                    IsPlaying = false;
                    _playAllCts?.Dispose(); _playAllCts = null;
                    PlayIcon = "▶️";
                }
            }
        }


        private async Task SetCurrentLesson(string lessonUid)
        {
            // Loads the lesson in the native language and shows its title. The selection handler
            // does not await this, so the title updates after the fetch completes.
            _currentLesson = await _lessonService.GetByUidAsync(lessonUid, AppSettings.LangNative);
            LessonTitle = _currentLesson.LessonTitle;
            OnPropertyChanged(nameof(LessonTitle));
        }

        /// <summary>
        /// Reloads whichever book LbUid currently names.
        /// </summary>
        public async Task LoadItemsAsync() => await LoadItemsAsync(LbUid);

        public async Task LoadItemsAsync(
        string lbUid, CancellationToken ct = default)
        {
            IsBusy = true;

            // LbUid is set first so commands that read it target the book being loaded.
            LbUid = lbUid;
            await _learningItemService.EnsureLearningBookDependenciesAsync(lbUid, ct);
            var userId = UserSession.Instance.UserId;
            var title = await _learningBookService.GetTitleAsync(lbUid);
            Title = title;

            // The list is cleared before the user check, so with no user the page shows no rows.
            LearningItems.Clear();
            if (string.IsNullOrEmpty(userId)) return;

            var langNative = AppSettings.LangNative;
            /* 1️⃣ cache-first (fast) */
            var items = await _learningItemService.GetListByUserBookAsync(lbUid, langNative,
            onRemoteUpdated: async () =>
            {
                var fresh = await _learningItemService.GetListByUserBookAsync(
                            lbUid, langNative, ct);
                await RefreshListAsync(fresh);
                IsBusy = false;
            });

            await RefreshListAsync(items);
            IsBusy = false;
        }

        private async Task RefreshListAsync(List<LearningItem> items)
        {

            // Rebuilds every wrapper from scratch. Only rows whose SourceTable is "LessonItem" add
            // their ids to the lesson-item and word lookups, but every row is still wrapped and
            // added.
            LearningItems.Clear();

            var sourceIds = items
            .Where(i => i.SourceTable == "LessonItem")
            .Select(i => i.SourceId)
            .ToList();

            var lessonItems = await _lessonItemService
                .GetListWithSourcesAsync(sourceIds,
                                        AppSettings.LangTarget,
                                        AppSettings.LangNative);

            var words = await _wordService
                .GetListFromLessonWordItemsAsync(lessonItems);

            foreach (var item in items)
            {
                var lw = new LearningItemWrapper(item);
                // Grab the actual domain entity

                lw.SourceEntity = item.SourceEntity;

                // A word is attached when its WordId equals the row's lesson-word SourceId; rows
                // with no lesson word get no detail. Each lookup scans the whole word list, so 200
                // rows and 200 words can take up to 40,000 comparisons.
                var wordEntity = words.FirstOrDefault(w => w.WordId == lw.LessonWord?.SourceId);
                if (wordEntity != null)
                {
                    lw.WordDetail = new WordWrapper(wordEntity);
                }

                // lw.SourceEntity already holds: LessonWord / LessonPhrase / LessonSentence / ...
                LearningItems.Add(lw);
            }
        }


        /* ------------------------------------------------------------
         * PropertyChanged → reacts when SelectedItem changes.
         * Use this hook to start any side‑effectful async work.
         * ---------------------------------------------------------- */
        partial void OnSelectedItemChanged(LearningItemWrapper value)
        {
            // A null selection is ignored. A LessonItem source starts a lesson lookup that is not
            // awaited.
            if (value is null) return;

            if (value.SourceEntity is LessonItem li)
                SetCurrentLesson(li.LessonUid);

            if (IsPlaying)
            {
                var idx = LearningItems.IndexOf(value);
                if (idx < 0) return;      // safety
                // The play loop's own selection has idx + 1 equal to the pointer after it
                // advances, or the same value before, so the pointer is left as it is. A user tap
                // moves it instead: while row 2 plays the pointer is 3, and tapping row 5 sets it
                // to 5, so row 5 plays next.
                if (idx + 1 != _selectedIndex)
                    _selectedIndex = idx;       // ← overwrite pointer
            }
        }

        /// <summary>
        /// Adjusts column count according to available width.
        /// Compact   : &lt; 450 dp  → 1 column
        /// Medium    : &lt; 600 dp  → 2 columns
        /// Wide      : &lt; 900 dp  → 4 columns
        /// Large     : else → 4 columns,
        ///             except when portrait → 2 columns.
        /// </summary>
        public void UpdateSpan(double width, double height)
        {
            // Examples: width 500 gives 2 columns; width 1000 with height 1200 is portrait and
            // gives 2; width 1000 with height 700 gives 4.
            CurrentSpan = width switch
            {
                < 450 => 1,
                < 600 => 2,
                < 900 => 4,
                _ => width > height ? 4 : 2
            };
            OnPropertyChanged(nameof(CurrentSpan));
        }

    }
}
