/*
 * Holds the state and commands behind a lesson's study screens: loading a lesson and its items,
 * filtering them by item type, reading them aloud one after another, recording the learner,
 * switching the panes of a two-pane host, and serving the reading and video pages with HTML,
 * subtitle cues, tokens, translations, lookups and cloze grades. Item loading fills _allItems, and
 * ApplyItemMode copies a filtered view into Items; playback, the reading HTML, the flashcard
 * source and the cue fallback all read from those lists, so items must be loaded first. Most voice
 * and display options are written to AppSettings as soon as they change, and playback reads
 * AppSettings rather than these properties.
 */
using System.Collections.ObjectModel;
using System.Net;
using System.Text;
using System.Text.Json;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Zalrator.Application.Reading;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Domain;
using RenraVel.Helpers;
using RenraVel.Messages;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Services.Translators;
using RenraVel.Views;

namespace RenraVel.ViewModels;

/// <summary>
/// View model of the lesson study screens: the sentence list (LessonItemPage), the two-pane host
/// (TabletHostPage), the reading pane (ReadingPage), the video pane (YTPlayerView / YTPlayerPage)
/// and the voice settings popup. One instance is shared by all panes of one host.
/// </summary>
public partial class LessonItemViewModel : ObservableObject
{
    /// <summary>
    /// Source table name used both when linking items to learning books and when opening the note
    /// page, so favourite lookups find the links ToggleArchiveAsync writes.
    /// </summary>
    private const string SourceTableLessonItem = "LessonItem";

    // Page types of the two-pane host: video, lesson items, reading, flashcards.
    private const string PageTypeVideo = "🎬";
    private const string PageTypeItems = "📝";
    private const string PageTypeReading = "📖";
    private const string PageTypeFlashcard = "🗂";
    /// <summary>
    /// Order of the page-type cycle in TogglePageTypeAsync; the index wraps from flashcards back to
    /// video.
    /// </summary>
    private static readonly string[] PageTypes = [PageTypeVideo, PageTypeItems, PageTypeReading, PageTypeFlashcard];

    private readonly ILessonLocalService _lessonService;
    private readonly ILessonItemLocalService _itemService;
    private readonly IWordService _wordService;
    private readonly ITranslationService _translationService;
    private readonly IUserItemViewResolver _resolver;
    private readonly IUserItemViewWriter _writer;
    private readonly IOfficialTranslationRepository _official;
    private readonly TTSService _ttsService;
    private readonly AudioRecorderCustomService _recorder;
    private readonly ILearningBookLocalService _learningBookService;
    private readonly ILearningItemLocalService _learningItemService;
    private readonly ITranslatorExtrasClient _extras;
    private readonly ILexemeGradeApiClient _lexemeGradeApi;
    private readonly SavedSenseService _savedSenseService;
    private readonly IWordSegmenter _segmenter;
    private readonly ITranslatorProviderFactory _translatorFactory;
    private readonly IAIWordResponsesService _aiWordService;
    private readonly YouTubeApiClient _ytClient;

    /// <summary>
    /// Every item of the lesson in OrderNo order; Items holds only the subset shown for ItemMode.
    /// </summary>
    private List<LessonItemWrapper> _allItems = [];
    /// <summary>
    /// Lexeme key to cloze grade; replaced whole by SetLessonGradeMap, updated by SetGradeAsync
    /// after a successful upload, cleared when another lesson opens.
    /// </summary>
    private Dictionary<string, int> _gradeMap = new(StringComparer.Ordinal);
    /// <summary>
    /// Session cache of word meanings keyed by lexeme key or surface; cleared when another lesson
    /// opens.
    /// </summary>
    private readonly Dictionary<string, string> _nativeCache = new(StringComparer.Ordinal);
    /// <summary>
    /// Parsed cues per video id; OpenLessonAsync does not clear it, so a video's cues stay for the
    /// life of the view model until ↻ replaces them.
    /// </summary>
    private readonly Dictionary<string, List<Cue2>> _cueCache = new(StringComparer.Ordinal);

    /// <summary>
    /// Cancels the running play-all loop; _playIndex is the row of Items where playback resumes,
    /// and _isOpeningLesson keeps CurrentLesson changes made while refilling the lesson list from
    /// opening a lesson.
    /// </summary>
    private CancellationTokenSource? _playCts;
    private int _playIndex;
    private bool _isOpeningLesson;

    /// <summary>Raised when the page should show the voice settings popup.</summary>
    public event EventHandler? RequestShowVoiceSettingPopup;

    /// <summary>Raised after a lesson's items are loaded, so the list goes back to its top.</summary>
    public event EventHandler? ScrollToTopRequested;

    /// <summary>Script for the video page (YTPlayerView); the view runs or queues it.</summary>
    public event Func<string, Task>? JsRequested;

    /// <summary>The two-pane host that shows this view model, when there is one.</summary>
    public ITabletHost? TabletHost { get; set; }

    public ObservableCollection<LessonWrapper> LessonList { get; } = new();
    public ObservableCollection<LessonItemWrapper> Items { get; } = new();

    /// <summary>
    /// These labels are matched literally by ApplyItemMode; "全部" and any unknown value show all
    /// items.
    /// </summary>
    public List<string> ItemModeOptions { get; } = new() { "全部", "單字", "片語", "句子" };
    public List<KeyValuePair<string, int>> SpeedList => Constants.SpeedOptions;
    public List<KeyValuePair<string, int>> PauseMsList => Constants.PauseMsOptions;
    public List<string> TtsProviderOptions { get; } = new() { "Google", "Azure" };

    private LessonWrapper currentLesson;

    /// <summary>
    /// The lesson shown. A lesson picker clears its selection while its list is refilled; that
    /// null is not taken as a lesson change.
    /// </summary>
    public LessonWrapper CurrentLesson
    {
        get => currentLesson;
        set
        {
            // A null arriving over a non-null lesson is dropped, so once set the lesson can be
            // replaced but never cleared.
            if (value == null && currentLesson != null) return;
            var old = currentLesson;
            // The old value is captured before SetProperty so the change handler can compare
            // lesson uids.
            if (SetProperty(ref currentLesson, value))
                OnCurrentLessonChanged(old, value);
        }
    }
    [ObservableProperty] private string lessonTitle = "";
    [ObservableProperty] private LessonItemWrapper? selectedLessonItem;
    /// <summary>
    /// Starts on "句子", so a new view shows only rows that are neither words nor phrases until
    /// another mode is picked.
    /// </summary>
    [ObservableProperty] private string itemMode = "句子";

    [ObservableProperty] private bool isBusy;
    [ObservableProperty] private bool isSync;
    [ObservableProperty] private bool isPlaying;
    [ObservableProperty] private string playIcon = "▶️";
    [ObservableProperty] private bool editMode;

    [ObservableProperty] private bool showSpeakText;
    [ObservableProperty] private string speakText = "";
    [ObservableProperty] private bool showChooseLesson;
    [ObservableProperty] private bool showHostSpeakText;
    [ObservableProperty] private bool showHostChooseLesson;

    // Voice settings, kept in AppSettings.
    [ObservableProperty] private KeyValuePair<string, int> selectedSpeed;
    [ObservableProperty] private KeyValuePair<string, int> pauseMs;
    [ObservableProperty] private int repeatFirst = AppSettings.RepeatFirst;
    [ObservableProperty] private int repeatLast = AppSettings.RepeatLast;
    [ObservableProperty] private bool byChunk = AppSettings.ByChunk;
    [ObservableProperty] private bool showNativeChunk = AppSettings.ShowNativeChunk;
    [ObservableProperty] private bool showTarget = AppSettings.ShowTarget;
    [ObservableProperty] private bool playNative = AppSettings.PlayNative;
    [ObservableProperty] private bool showNative = AppSettings.ShowNative;
    [ObservableProperty] private bool loop = AppSettings.Loop;
    [ObservableProperty] private bool loopSentence = AppSettings.LoopSentence;
    [ObservableProperty] private bool toPlayCache = AppSettings.ToPlayCache;
    [ObservableProperty] private string ttsProvider = AppSettings.TtsProvider;

    // Recording.
    [ObservableProperty] private string lastFilePath = "";
    [ObservableProperty] private bool isRecording;
    [ObservableProperty] private string recordingButtonText = "🎙️";
    [ObservableProperty] private string stopButtonText = "";

    // Reading pane.
    [ObservableProperty] private bool checkedAudio = AppSettings.ReadingHasAudio;
    [ObservableProperty] private bool checkedDict = AppSettings.ReadingHasDict;
    [ObservableProperty] private bool checkedTranslate = AppSettings.ReadingHasTranslate;
    [ObservableProperty] private bool showKana = AppSettings.ShowKana;
    [ObservableProperty] private bool maskBlankShowFirstLetter = AppSettings.MaskBlankShowFirstLetter;
    [ObservableProperty] private bool maskAgain = AppSettings.MaskAgain;
    [ObservableProperty] private bool maskHard = AppSettings.MaskHard;
    [ObservableProperty] private bool maskGood = AppSettings.MaskGood;
    [ObservableProperty] private bool maskEasy = AppSettings.MaskEasy;
    [ObservableProperty] private string native = "";
    [ObservableProperty] private string explanation = "";
    [ObservableProperty] private string contextHtml = "";

    // Two-pane host.
    [ObservableProperty] private bool isSinglePane;
    [ObservableProperty] private string paneModeText = "◫";
    [ObservableProperty] private string pageTypeText = PageTypeItems;
    [ObservableProperty] private bool showPane1Host = true;

    /// <summary>
    /// True when the target language code begins with "ja"; the reading HTML adds ruby readings
    /// only then.
    /// </summary>
    public bool IsJapanese => (AppSettings.LangTarget ?? "").StartsWith("ja", StringComparison.OrdinalIgnoreCase);

    public LessonItemViewModel(
        ILessonLocalService lessonService,
        ILessonItemLocalService itemService,
        IWordService wordService,
        ITranslationService translationService,
        IUserItemViewResolver resolver,
        IUserItemViewWriter writer,
        IOfficialTranslationRepository official,
        TTSService ttsService,
        AudioRecorderCustomService recorder,
        ILearningBookLocalService learningBookService,
        ILearningItemLocalService learningItemService,
        ITranslatorExtrasClient extras,
        ILexemeGradeApiClient lexemeGradeApi,
        SavedSenseService savedSenseService,
        IWordSegmenter segmenter,
        ITranslatorProviderFactory translatorFactory,
        IAIWordResponsesService aiWordService,
        YouTubeApiClient ytClient)
    {
        _lessonService = lessonService;
        _itemService = itemService;
        _wordService = wordService;
        _translationService = translationService;
        _resolver = resolver;
        _writer = writer;
        _official = official;
        _ttsService = ttsService;
        _recorder = recorder;
        _learningBookService = learningBookService;
        _learningItemService = learningItemService;
        _extras = extras;
        _lexemeGradeApi = lexemeGradeApi;
        _savedSenseService = savedSenseService;
        _segmenter = segmenter;
        _translatorFactory = translatorFactory;
        _aiWordService = aiWordService;
        _ytClient = ytClient;

        // Picks the saved speed from the list, falling back to the entry with value 100, which
        // SpeedList must contain or First throws; the pause falls back to the first option.
        selectedSpeed = SpeedList.FirstOrDefault(x => x.Value == AppSettings.Speed, SpeedList.First(x => x.Value == 100));
        pauseMs = PauseMsList.FirstOrDefault(x => x.Value == AppSettings.PauseMs, PauseMsList[0]);
        SpeakCommand = new AsyncRelayCommand<string?>(SpeakTextAsync);
    }

    #region Lesson and items

    /// <summary>
    /// Fills the lesson chooser with the lessons of the current lesson's course (or the lesson
    /// alone when it has no course); the current lesson keeps its own instance in the list.
    /// </summary>
    public async Task LoadLessonList(LessonWrapper current)
    {
        if (current == null) return;
        // Set for the whole refill so that the CurrentLesson assignment below, and picker
        // selection changes during the refill, do not start OpenLessonAsync.
        _isOpeningLesson = true;
        try
        {
            var list = new List<LessonWrapper>();
            if (!string.IsNullOrEmpty(current.CourseUid))
            {
                var lessons = await _lessonService.GetListByCourseUidAsync(current.CourseUid);
                // Course-type rows and untitled lessons are left out of the chooser.
                foreach (var lesson in lessons.Where(l => l.LessonType != LessonType.Course && !string.IsNullOrEmpty(l.LessonTitle)))
                {
                    // Reusing the passed instance keeps reference equality, so
                    // LessonList.IndexOf(CurrentLesson) in MoveLesson finds it.
                    list.Add(lesson.LessonUid == current.LessonUid
                        ? current
                        : new LessonWrapper(lesson, false, 0));
                }
            }
            // When the course list lacks the current lesson, or there is no course, it is put
            // first so the chooser always contains it.
            if (!list.Any(l => l.LessonUid == current.LessonUid))
                list.Insert(0, current);

            // LessonList is bound to the UI, so it is changed on the main thread.
            await MainThread.InvokeOnMainThreadAsync(() =>
            {
                LessonList.Clear();
                foreach (var l in list) LessonList.Add(l);
                CurrentLesson = current;
                // The pickers lost their selection while the list was refilled.
                OnPropertyChanged(nameof(CurrentLesson));
            });
        }
        finally
        {
            _isOpeningLesson = false;
        }
    }

    /// <summary>
    /// Loads the current lesson's items from the local store; when the background pull brings
    /// newer rows, the list is loaded again.
    /// </summary>
    public async Task LoadItemsAsync()
    {
        // The lesson is captured once; the reload callback compares against it to ignore newer
        // rows that arrive after the user has switched lessons.
        var lesson = CurrentLesson;
        if (lesson == null) return;

        IsBusy = true;
        try
        {
            var userId = UserSession.Instance.UserId;
            // The lesson's own target language wins over the app setting; the native language
            // always comes from AppSettings.
            var langTarget = lesson.Lesson?.LangTarget ?? AppSettings.LangTarget;
            var langNative = AppSettings.LangNative;

            IsSync = true;
            var items = await _itemService.GetListByLessonAsync(userId, lesson.LessonUid, langTarget, langNative, () =>
            {
                // Newer rows arrived from the server: reload once, from the local store only.
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    if (CurrentLesson?.LessonUid != lesson.LessonUid) return;
                    var fresh = await _itemService.GetListByLessonAsync(userId, lesson.LessonUid, langTarget, langNative, ct: default);
                    await ShowItemsAsync(fresh, langTarget, langNative);
                    IsSync = false;
                });
            });
            await ShowItemsAsync(items, langTarget, langNative);
            // Raised only after the first display; the later reload in the callback keeps the
            // scroll position.
            ScrollToTopRequested?.Invoke(this, EventArgs.Empty);
        }
        finally
        {
            IsBusy = false;
            // The background pull keeps IsSync on until it calls back; a pull that finds nothing
            // new never calls back, so the flag is cleared after a short wait.
            _ = Task.Delay(3000).ContinueWith(_ => MainThread.BeginInvokeOnMainThread(() => IsSync = false));
        }
    }

    /// <summary>
    /// Builds wrappers for the items, attaches word details and favourite marks, then replaces
    /// _allItems and resets playback before showing them. Items with no stored voice get the
    /// provider's first voice for the language, or an empty string when none is listed.
    /// </summary>
    private async Task ShowItemsAsync(List<LessonItem> items, string langTarget, string langNative)
    {
        var provider = AppSettings.TtsProvider;
        var defaultTarget = DefaultVoice(provider, langTarget);
        var defaultNative = DefaultVoice(provider, langNative);

        // Rows are ordered by OrderNo so list position, play order and reading order agree.
        var ordered = items.OrderBy(i => i.OrderNo).ToList();
        var wrappers = ordered.Select(i => new LessonItemWrapper(i, _itemService, langTarget, langNative,
            _wordService, _translationService, _ttsService, _resolver, _writer, _official,
            string.IsNullOrEmpty(i.TargetVoice) ? defaultTarget : i.TargetVoice,
            string.IsNullOrEmpty(i.NativeVoice) ? defaultNative : i.NativeVoice)).ToList();

        // Word details of the lesson's word items.
        var wordItems = ordered.Where(i => i.ItemType == LessonItemType.Word).ToList();
        if (wordItems.Count > 0)
        {
            var words = await _wordService.GetListFromLessonWordItemsAsync(wordItems);
            foreach (var w in wrappers.Where(x => x.ItemType == LessonItemType.Word))
            {
                // Word items are matched to word details through SourceId; an item with no match
                // gets no WordDetail.
                var word = words.FirstOrDefault(x => x.WordId == w.Entity.SourceId);
                if (word != null) w.WordDetail = new WordWrapper(word);
            }
        }

        // ♥ marks items kept in at least one (not archived) learning book.
        var uids = wrappers.Select(w => w.ItemUid).ToList();
        if (uids.Count > 0)
        {
            var fav = await _learningItemService.GetFavoriteStatusAcrossBooksAsync(
                UserSession.Instance.UserId, AppSettings.LangTarget, SourceTableLessonItem, uids);
            foreach (var w in wrappers)
                w.IsArchivedOverall = fav.TryGetValue(w.ItemUid, out var f) && f;
        }

        _allItems = wrappers;
        // Reset because the old index may point past the new list.
        _playIndex = 0;
        await MainThread.InvokeOnMainThreadAsync(ApplyItemMode);
    }

    /// <summary>
    /// Rebuilds Items from _allItems for the current mode and stamps each wrapper with the mode;
    /// speaker buttons are hidden in word and phrase modes. For example with "片語" only Phrase rows
    /// are shown, each with IsWordOrPhraseMode true and ShowSpeaker false.
    /// </summary>
    private void ApplyItemMode()
    {
        IEnumerable<LessonItemWrapper> shown = ItemMode switch
        {
            "單字" => _allItems.Where(i => i.ItemType == LessonItemType.Word),
            "片語" => _allItems.Where(i => i.ItemType == LessonItemType.Phrase),
            "句子" => _allItems.Where(i => i.ItemType != LessonItemType.Word && i.ItemType != LessonItemType.Phrase),
            _ => _allItems
        };
        bool isWordOrPhrase = ItemMode is "單字" or "片語";

        Items.Clear();
        foreach (var item in shown)
        {
            item.ItemMode = ItemMode;
            item.IsWordOrPhraseMode = isWordOrPhrase;
            item.ShowSpeaker = !isWordOrPhrase;
            Items.Add(item);
        }
    }

    partial void OnItemModeChanged(string value)
    {
        // The filtered list has different indexes, so playback restarts from the top.
        _playIndex = 0;
        ApplyItemMode();
    }

    private void OnCurrentLessonChanged(LessonWrapper oldValue, LessonWrapper newValue)
    {
        LessonTitle = newValue?.LessonTitle ?? "";
        // Choosing another lesson in the chooser (or ⬆/⬇) opens it; the first lesson is loaded
        // by the page that received it.
        if (_isOpeningLesson || oldValue == null || newValue == null || oldValue.LessonUid == newValue.LessonUid)
            return;
        // Not awaited: the setter returns at once and the lesson loads in the background.
        _ = OpenLessonAsync(newValue);
    }

    private async Task OpenLessonAsync(LessonWrapper lesson)
    {
        // Playback stops first so the loop does not read Items while it is replaced.
        await StopAsync();
        // Grades and cached meanings belong to the previous lesson.
        _gradeMap.Clear();
        _nativeCache.Clear();
        ShowChooseLesson = false;
        ShowHostChooseLesson = false;
        await LoadItemsAsync();
        // The video pane is reloaded only inside a two-pane host and only for lessons with a
        // video.
        if (TabletHost != null && !string.IsNullOrEmpty(lesson.VideoId))
            await TabletHost.LoadYTPage(lesson.VideoId);
    }

    partial void OnSelectedLessonItemChanged(LessonItemWrapper? value)
    {
        // A tapped row is where "play all" goes on from.
        if (value == null) return;
        var idx = Items.IndexOf(value);
        // The index is taken in Items, the filtered list, which is also the list PlayAllAsync
        // indexes.
        if (idx >= 0) _playIndex = idx;
    }

    [RelayCommand]
    private void ToggleChooseLesson() => ShowChooseLesson = !ShowChooseLesson;

    [RelayCommand]
    private void ToggleHostChooseLesson() => ShowHostChooseLesson = !ShowHostChooseLesson;

    [RelayCommand]
    private void LessonLast() => MoveLesson(-1);

    [RelayCommand]
    private void LessonNext() => MoveLesson(+1);

    /// <summary>
    /// Steps through LessonList by -1 or +1; at either end, or when the current lesson is not in
    /// the list, nothing happens. Setting CurrentLesson then opens the lesson through its setter.
    /// </summary>
    private void MoveLesson(int step)
    {
        if (CurrentLesson == null || LessonList.Count == 0) return;
        var idx = LessonList.IndexOf(CurrentLesson);
        var next = idx + step;
        if (idx < 0 || next < 0 || next >= LessonList.Count) return;
        CurrentLesson = LessonList[next];
    }

    [RelayCommand]
    private async Task CreateVocabAsync()
    {
        if (CurrentLesson == null) return;
        // The lesson uid is escaped because it travels as a Shell query parameter.
        await Shell.Current.GoToAsync($"{nameof(ImportLessonPage)}?lessonUid={Uri.EscapeDataString(CurrentLesson.LessonUid)}");
    }

    [RelayCommand]
    private async Task SetItemNoteAsync(LessonItemWrapper item)
    {
        if (item == null || CurrentLesson == null) return;
        await Shell.Current.GoToAsync(
            $"{nameof(UserNotePage)}?SourceTable={SourceTableLessonItem}&SourceUid={Uri.EscapeDataString(item.ItemUid)}&LessonUid={Uri.EscapeDataString(CurrentLesson.LessonUid)}");
    }

    [RelayCommand]
    private async Task SetLessonNoteAsync()
    {
        if (CurrentLesson == null) return;
        var uid = Uri.EscapeDataString(CurrentLesson.LessonUid);
        await Shell.Current.GoToAsync($"{nameof(UserNotePage)}?SourceTable=Lesson&SourceUid={uid}&LessonUid={uid}");
    }

    /// <summary>AI word details for one row (meaning, lemma, part of speech, IPA, example).</summary>
    [RelayCommand]
    private async Task AddAIWordAsync(LessonItemWrapper wrapper)
    {
        if (wrapper == null || CurrentLesson == null) return;
        // Offline, the learner gets an alert and no request is made.
        if (!Services.Sync.NetworkService.IsWebOnline)
        {
            await Shell.Current.DisplayAlertAsync("Info", "離線狀態無法操作本功能!", "OK");
            return;
        }

        IsBusy = true;
        try
        {
            // Names of the fields requested from the AI word service.
            var labels = new List<string> { "WordTense", "Lemma", "Level", "PartofSpeech", "GrammarPoint", "Definition", "Example", "Translation", "IPA" };
            var word = await _aiWordService.GenerateWordInfoAsync(CurrentLesson.LessonUid, wrapper.Entity,
                AppSettings.LangTarget, AppSettings.LangNative, labels, AppSettings.AIModel);
            // A null result leaves the row unchanged; IsBusy is still cleared by finally.
            if (word == null) return;
            wrapper.WordDetail = new WordWrapper(word);
            // Only word rows write the result back to the stored lesson word; other row types just
            // show it.
            if (wrapper.ItemType == LessonItemType.Word)
                await _itemService.RenewLessonWordAsync(word, wrapper.ItemUid);
        }
        finally
        {
            IsBusy = false;
        }
    }

    #endregion

    #region Learning books

    public async Task<List<LearningBook>> GetBooksAsync()
    {
        var books = await _learningBookService.GetListAsync(UserSession.Instance.UserId, AppSettings.LangTarget);
        // Archived books are left out.
        return books.Where(b => !b.IsArchived).ToList();
    }

    public async Task<HashSet<string>> GetBookIdsForItemAsync(LessonItemWrapper item)
        => await _learningItemService.GetActiveBookIdsForItemAsync(
            UserSession.Instance.UserId, AppSettings.LangTarget, SourceTableLessonItem, item.ItemUid);

    /// <summary>
    /// Puts the item into the book, or takes it out (archives it there) when it is in already.
    /// </summary>
    [RelayCommand]
    private async Task ToggleArchiveAsync(ToggleParamOfLessonItem p)
    {
        if (p?.Item == null || p.Book == null) return;
        var userId = UserSession.Instance.UserId;
        var langTarget = AppSettings.LangTarget;

        // Finds the item's existing link to this book by source id, keeping only lesson-item
        // links.
        var existing = (await _learningItemService.GetListBySourceIdsAsync(new List<string> { p.Item.ItemUid }, AppSettings.LangNative))
            .FirstOrDefault(li => li.LBUid == p.Book.LBUid && li.SourceTable == SourceTableLessonItem);

        if (existing != null)
        {
            // An existing link is archived when the item is currently in the book and unarchived
            // when it is not, so the link row is reused rather than duplicated.
            await _learningItemService.SetArchivedAsync(p.Book.LBUid, existing.LearningItemUid, p.CurrentlyIn);
        }
        else if (!p.CurrentlyIn)
        {
            // A new link is created only when there is none and the item is not in the book yet;
            // with no link and CurrentlyIn true nothing is written.
            await _learningItemService.UploadUpsertAsync(new LearningItem
            {
                LearningItemUid = Guid.NewGuid().ToString(),
                UserId = userId,
                TargetLang = langTarget,
                LBUid = p.Book.LBUid,
                SourceTable = SourceTableLessonItem,
                SourceId = p.Item.ItemUid,
                SourceType = (int)p.Item.ItemType,
                CreatedBy = userId,
                UpdatedBy = userId,
                IsArchived = false
            });
        }

        // The ♥ is recomputed from all active books rather than from this toggle, since the item
        // may sit in other books too.
        var books = await GetBookIdsForItemAsync(p.Item);
        MainThread.BeginInvokeOnMainThread(() => p.Item.IsArchivedOverall = books.Count > 0);
    }

    #endregion

    #region Speaking and playing

    /// <summary>
    /// Written through only for a real option; a default KeyValuePair has a null Key and is
    /// ignored.
    /// </summary>
    partial void OnSelectedSpeedChanged(KeyValuePair<string, int> value) { if (value.Key != null) AppSettings.Speed = value.Value; }
    partial void OnPauseMsChanged(KeyValuePair<string, int> value) { if (value.Key != null) AppSettings.PauseMs = value.Value; }
    partial void OnRepeatFirstChanged(int value) => AppSettings.RepeatFirst = value;
    partial void OnRepeatLastChanged(int value) => AppSettings.RepeatLast = value;
    partial void OnByChunkChanged(bool value) => AppSettings.ByChunk = value;
    partial void OnShowNativeChunkChanged(bool value) => AppSettings.ShowNativeChunk = value;
    partial void OnShowTargetChanged(bool value) => AppSettings.ShowTarget = value;
    partial void OnPlayNativeChanged(bool value) => AppSettings.PlayNative = value;
    partial void OnShowNativeChanged(bool value) => AppSettings.ShowNative = value;
    partial void OnLoopChanged(bool value) => AppSettings.Loop = value;
    partial void OnLoopSentenceChanged(bool value) => AppSettings.LoopSentence = value;
    partial void OnToPlayCacheChanged(bool value) => AppSettings.ToPlayCache = value;
    /// <summary>
    /// An empty provider is not saved, so the last chosen provider stays.
    /// </summary>
    partial void OnTtsProviderChanged(string value) { if (!string.IsNullOrEmpty(value)) AppSettings.TtsProvider = value; }
    partial void OnCheckedAudioChanged(bool value) => AppSettings.ReadingHasAudio = value;
    partial void OnCheckedDictChanged(bool value) => AppSettings.ReadingHasDict = value;
    partial void OnCheckedTranslateChanged(bool value) => AppSettings.ReadingHasTranslate = value;
    partial void OnShowKanaChanged(bool value) => AppSettings.ShowKana = value;
    partial void OnMaskBlankShowFirstLetterChanged(bool value) => AppSettings.MaskBlankShowFirstLetter = value;
    partial void OnMaskAgainChanged(bool value) => AppSettings.MaskAgain = value;
    partial void OnMaskHardChanged(bool value) => AppSettings.MaskHard = value;
    partial void OnMaskGoodChanged(bool value) => AppSettings.MaskGood = value;
    partial void OnMaskEasyChanged(bool value) => AppSettings.MaskEasy = value;

    [RelayCommand]
    private void ToggleSpeak() => ShowSpeakText = !ShowSpeakText;

    [RelayCommand]
    private void ToggleHostSpeak() => ShowHostSpeakText = !ShowHostSpeakText;

    [RelayCommand]
    private void ClearText() => SpeakText = "";

    [RelayCommand]
    private void ShowVoiceSettingPopup() => RequestShowVoiceSettingPopup?.Invoke(this, EventArgs.Empty);

    /// <summary>
    /// Speaks the parameter (e.g. a phrase example), or the free text box when there is none.
    /// </summary>
    public IAsyncRelayCommand<string?> SpeakCommand { get; }

    /// <summary>
    /// Falls back to SpeakText when the parameter is blank, and speaks RepeatFirst times, at least
    /// once, pausing PauseMs between repeats but not after the last: with RepeatFirst 3 and PauseMs
    /// 500 it speaks, waits, speaks, waits, speaks.
    /// </summary>
    private async Task SpeakTextAsync(string? text)
    {
        text = string.IsNullOrWhiteSpace(text) ? SpeakText : text;
        if (string.IsNullOrWhiteSpace(text)) return;
        var repeat = Math.Max(1, RepeatFirst);
        for (int i = 0; i < repeat; i++)
        {
            await SpeakAsync(text);
            if (AppSettings.PauseMs > 0 && i < repeat - 1)
                await Task.Delay(AppSettings.PauseMs);
        }
    }

    /// <summary>
    /// Speaks a text in the target language with the lesson's voice (the item's own voice when the
    /// item is known).
    /// </summary>
    public async Task SpeakAsync(string text, string? lessonItemUid = null)
    {
        if (string.IsNullOrWhiteSpace(text)) return;
        var provider = AppSettings.TtsProvider;
        // With no uid or no matching item the voice is empty and the default voice for the target
        // language is used.
        var voice = _allItems.FirstOrDefault(i => i.ItemUid == lessonItemUid)?.Entity.TargetVoice;
        if (string.IsNullOrEmpty(voice))
            voice = DefaultVoice(provider, AppSettings.LangTarget);
        else if (provider.Contains("google", StringComparison.OrdinalIgnoreCase))
            voice = VoiceHelper.MapToWavenet(voice);

        // Uses the current speed, one repeat and no pause; no cancellation token is passed here.
        await _ttsService.PlayTextAsync(CurrentLesson?.LessonUid, provider, text, voice, false, AppSettings.Speed, 1, 0, true);
    }

    /// <summary>
    /// Plays or pauses the whole lesson, going on from the tapped (or last) row. The command stays
    /// enabled while playing, so the same button pauses.
    /// </summary>
    [RelayCommand(AllowConcurrentExecutions = true)]
    private async Task TogglePlayingAsync()
    {
        // Because concurrent executions are allowed, a second press runs while the first is still
        // playing and takes this branch to stop it.
        if (IsPlaying)
        {
            await StopAsync();
            return;
        }
        if (Items.Count == 0 || CurrentLesson == null) return;

        // A fresh token source per run, so StopAsync cancels only the run now in progress.
        _playCts = new CancellationTokenSource();
        var ct = _playCts.Token;
        IsPlaying = true;
        PlayIcon = "⏸️";
        try
        {
            // Stopping ends PlayAllAsync with a cancellation exception, which is swallowed;
            // finally restores the button either way.
            await PlayAllAsync(ct);
        }
        catch (OperationCanceledException)
        {
        }
        finally
        {
            IsPlaying = false;
            PlayIcon = "▶️";
        }
    }

    /// <summary>
    /// Plays Items from _playIndex onward; past the end it wraps to the top when Loop is on, else
    /// resets to 0 and returns. A cancel is thrown before _playIndex advances, so the index stays
    /// on the interrupted row and the next play resumes there.
    /// </summary>
    private async Task PlayAllAsync(CancellationToken ct)
    {
        // Not null here: TogglePlayingAsync checked it before starting.
        var lessonUid = CurrentLesson.LessonUid;
        var provider = AppSettings.TtsProvider;
        // An index left beyond the list starts from the top.
        if (_playIndex < 0 || _playIndex >= Items.Count) _playIndex = 0;

        while (!ct.IsCancellationRequested)
        {
            if (_playIndex >= Items.Count)
            {
                if (!AppSettings.Loop) { _playIndex = 0; break; }
                _playIndex = 0;
            }

            var item = Items[_playIndex];
            // Asks the list view to scroll to the row being played.
            WeakReferenceMessenger.Default.Send(new ScrollToMessage(_playIndex));
            item.IsPlaying = true;
            item.UpdateChunkIsPlaying(true);
            try
            {
                do
                {
                    // LoopSentence is read from AppSettings each round, so switching it off ends
                    // the repeat after the current pass.
                    await PlayItemAsync(item, lessonUid, provider, ct);
                } while (AppSettings.LoopSentence && !ct.IsCancellationRequested);
            }
            finally
            {
                // Clears the highlight even when the item is cancelled mid-speech.
                item.IsPlaying = false;
                item.UpdateChunkIsPlaying(false);
            }
            ct.ThrowIfCancellationRequested();
            _playIndex++;
        }
    }

    /// <summary>
    /// When ByChunk is on and the item has chunks, each chunk split on the full-width slash is
    /// spoken RepeatFirst times, then the native text once if PlayNative is on; otherwise the TTS
    /// service plays the whole item with both voices, the repeat counts and the native setting. For
    /// example "A／B／" gives two calls, for A and B, since empty entries are dropped.
    /// </summary>
    private async Task PlayItemAsync(LessonItemWrapper item, string lessonUid, string provider, CancellationToken ct)
    {
        var entity = item.Entity;
        var targetVoice = string.IsNullOrEmpty(entity.TargetVoice) ? DefaultVoice(provider, AppSettings.LangTarget) : entity.TargetVoice;
        var nativeVoice = string.IsNullOrEmpty(entity.NativeVoice) ? DefaultVoice(provider, AppSettings.LangNative) : entity.NativeVoice;

        if (AppSettings.ByChunk && !string.IsNullOrEmpty(item.EffectiveTargetChunks))
        {
            foreach (var chunk in item.EffectiveTargetChunks.Split('／', StringSplitOptions.RemoveEmptyEntries))
            {
                ct.ThrowIfCancellationRequested();
                await _ttsService.PlayTextAsync(lessonUid, provider, chunk, targetVoice, false,
                    AppSettings.Speed, AppSettings.RepeatFirst, AppSettings.PauseMs, true, ct);
            }
            if (AppSettings.PlayNative && !string.IsNullOrEmpty(item.EffectiveNative))
                await _ttsService.PlayTextAsync(lessonUid, provider, item.EffectiveNative, nativeVoice, false,
                    AppSettings.Speed, 1, AppSettings.PauseMs, true, ct);
        }
        else
        {
            await _ttsService.PlaySingleItemAsync(lessonUid, provider, entity, targetVoice, nativeVoice,
                AppSettings.Speed, AppSettings.RepeatFirst, AppSettings.PauseMs, AppSettings.PlayNative, AppSettings.RepeatLast, true, ct);
        }
    }

    [RelayCommand]
    public async Task StopAsync()
    {
        // Cancels the play loop's token, then calls the TTS service's Cancel and StopAsync; the
        // flags are reset here too, so the button is right even when no loop was running.
        _playCts?.Cancel();
        _ttsService.Cancel();
        await _ttsService.StopAsync();
        IsPlaying = false;
        PlayIcon = "▶️";
    }

    private static string DefaultVoice(string provider, string lang)
    {
        try
        {
            // First voice VoiceHelper lists for the provider and language.
            return VoiceHelper.GetVoiceByLanguage(provider, lang, 0).Value;
        }
        catch (ArgumentOutOfRangeException)
        {
            // No voice is listed for this language: the TTS service picks one.
            return "";
        }
    }

    #endregion

    #region Recording

    [RelayCommand]
    private async Task StartRecordingAsync()
    {
        // A second start while recording does nothing, as does a stop while idle below.
        if (IsRecording) return;
        await _recorder.StartRecordingAsync();
        IsRecording = true;
        RecordingButtonText = "🔴";
        StopButtonText = "⏹️";
    }

    [RelayCommand]
    private async Task StopRecordingAsync()
    {
        if (!IsRecording) return;
        var path = await _recorder.StopRecordingAsync();
        IsRecording = false;
        RecordingButtonText = "🎙️";
        StopButtonText = "";
        // Falls back to the recorder's last output path, then to an empty string; an empty path
        // makes PlayRecordingAsync return early.
        LastFilePath = path ?? _recorder.LastOutputFilePath ?? "";
    }

    [RelayCommand]
    private async Task PlayRecordingAsync()
    {
        if (string.IsNullOrEmpty(LastFilePath)) return;
        await _recorder.PlayLastOutputAsync();
    }

    /// <summary>Opens the sentence-by-sentence recording and pronunciation check.</summary>
    public async Task GoToRecordingPageAsync()
    {
        if (CurrentLesson == null) return;
        // Uses the filtered Items, so only the rows shown in the current mode are recorded; rows
        // with a blank target are skipped.
        var items = Items.Where(i => !string.IsNullOrWhiteSpace(i.Target))
                         .Select(i => new RecordingItem { Target = i.Target })
                         .ToList();
        if (items.Count == 0) return;

        // Playback is stopped so lesson audio does not run under the recording page.
        await StopAsync();
        // The recording view model is built from the app's service provider with the lesson uid as
        // an extra constructor argument.
        var vm = ActivatorUtilities.CreateInstance<RecordingViewModel>(App._serviceProvider, CurrentLesson.LessonUid);
        await Shell.Current.Navigation.PushAsync(new RecordingPage(vm, items));
    }

    #endregion

    #region Two-pane host

    [RelayCommand]
    private void ToggleLayout()
    {
        IsSinglePane = !IsSinglePane;
        PaneModeText = IsSinglePane ? "▭" : "◫";
        // Pane 1 is shown in two-pane mode, and in single-pane mode only while the page type is
        // video.
        ShowPane1Host = !IsSinglePane || PageTypeText == PageTypeVideo;
        // Other views learn the page type again after the layout change.
        WeakReferenceMessenger.Default.Send(new PageTypeMessage(PageTypeText));
    }

    /// <summary>Video → lesson items → reading → flashcards → video.</summary>
    [RelayCommand]
    private async Task TogglePageTypeAsync()
    {
        // A text not in PageTypes gives -1, so the cycle restarts at video: (-1 + 1) % 4 = 0; from
        // flashcards, (3 + 1) % 4 = 0 also wraps to video.
        var idx = Array.IndexOf(PageTypes, PageTypeText);
        PageTypeText = PageTypes[(idx + 1) % PageTypes.Length];
        ShowPane1Host = !IsSinglePane || PageTypeText == PageTypeVideo;

        if (TabletHost != null)
        {
            // Video keeps the current right pane mode, so the right side stays as it was.
            var mode = PageTypeText switch
            {
                PageTypeReading => RightPaneMode.Reading,
                PageTypeFlashcard => RightPaneMode.Flashcard,
                PageTypeItems => RightPaneMode.LessonItems,
                _ => TabletHost.CurrentRightPaneMode()
            };
            // The right pane is switched only when the mode actually changes.
            if (mode != TabletHost.CurrentRightPaneMode())
                await TabletHost.ShowRightPaneModeAsync(mode);
        }
        WeakReferenceMessenger.Default.Send(new PageTypeMessage(PageTypeText));
    }

    public async Task<ReadingPage> GetReadingPage()
    {
        // ContextHtml is rebuilt from _allItems on each call, so items must be loaded before the
        // reading page is requested.
        ContextHtml = await HtmlTemplateLoader.LoadReadingHtmlAsync(BuildReadingHtml());
        var gradeApi = App._serviceProvider.GetRequiredService<ILexemeGradeApiClient>();
        return new ReadingPage(this, gradeApi);
    }

    public async Task<FlashcardPage> GetFlashcardPage()
    {
        var vm = App._serviceProvider.GetRequiredService<FlashcardViewModel>();
        // Gets every item uid of the lesson as JSON, regardless of the item-mode filter.
        vm.SerializedIds = JsonSerializer.Serialize(_allItems.Select(i => i.ItemUid).ToList());
        var page = new FlashcardPage(vm);
        // The source is reset after the page is built, with the this-lesson source.
        await vm.ResetSource(FlashcardSourceType.ThisLesson, null);
        return page;
    }

    #endregion

    #region Video (subtitles)

    /// <summary>
    /// Cues of the video: the subtitle file fetched by ↻ (kept under AppData/vtt), else the
    /// time lines stored on the lesson's sentences. Null when neither exists.
    /// </summary>
    public async Task<IEnumerable<Cue2>> GetCues(string videoId)
    {
        // Null for a blank id as well, so callers must handle null as well as a list.
        if (string.IsNullOrWhiteSpace(videoId)) return null;
        if (_cueCache.TryGetValue(videoId, out var cached)) return cached;

        var file = VttFilePath(videoId);
        // A file that parses to no cues is ignored and the items are tried instead.
        if (File.Exists(file))
        {
            var cues = ParseVtt(await File.ReadAllTextAsync(file));
            if (cues.Count > 0)
            {
                _cueCache[videoId] = cues;
                return cues;
            }
        }

        var fromItems = new List<Cue2>();
        // Only Sentence rows with a readable Timeline count; their Target becomes the cue text.
        foreach (var item in _allItems.Where(i => i.ItemType == LessonItemType.Sentence))
        {
            if (TryParseTimeline(item.Entity.Timeline, out var start, out var end))
                fromItems.Add(new Cue2(start, end, item.Target));
        }
        if (fromItems.Count > 0)
        {
            _cueCache[videoId] = fromItems;
            return fromItems;
        }
        // Nothing is cached when no cues are found, so a later call tries again.
        return null;
    }

    /// <summary>
    /// ↻: imports the video's subtitles through the server again and stores the subtitle file,
    /// then reloads the video pane.
    /// </summary>
    [RelayCommand]
    private async Task DownloadVTTAsync()
    {
        var lesson = CurrentLesson;
        if (lesson == null || string.IsNullOrEmpty(lesson.VideoId)) return;
        IsBusy = true;
        try
        {
            var result = await _ytClient.ImportAsync(UserSession.Instance.AccessToken,
                new SubtitleImportRequest(lesson.VideoId, AppSettings.LangTarget, lesson.LessonUid, true));
            // A failed import, or one with no subtitle path, shows an alert and stores nothing.
            if (result == null || !result.Success || string.IsNullOrEmpty(result.VttPath))
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法取得字幕", "OK");
                return;
            }

            // The subtitle text is fetched with the "Cloud" named client from the path the import
            // returned.
            var http = App._serviceProvider.GetRequiredService<IHttpClientFactory>().CreateClient("Cloud");
            var vtt = await http.GetStringAsync(result.VttPath);
            var cues = ParseVtt(vtt);
            // Text that parses to no cues is not saved, so an earlier good file stays in place.
            if (cues.Count == 0)
            {
                await Shell.Current.DisplayAlertAsync("Alert", "無法取得字幕", "OK");
                return;
            }
            // The vtt folder is created first, since WriteAllTextAsync does not create folders.
            Directory.CreateDirectory(Path.GetDirectoryName(VttFilePath(lesson.VideoId))!);
            await File.WriteAllTextAsync(VttFilePath(lesson.VideoId), vtt);
            // Updated so GetCues returns the new cues on the reload that follows.
            _cueCache[lesson.VideoId] = cues;

            if (TabletHost != null)
                await TabletHost.LoadYTPage(lesson.VideoId);
        }
        catch (HttpRequestException ex)
        {
            // Only HTTP failures are shown here; other exceptions leave the command.
            await Shell.Current.DisplayAlertAsync("Alert", ex.Message, "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    private static string VttFilePath(string videoId)
        => Path.Combine(FileSystem.AppDataDirectory, "vtt", videoId + ".vtt");

    /// <summary>Cues of a WebVTT text ("00:00:01.000 --> 00:00:03.500" then the text lines).</summary>
    private static List<Cue2> ParseVtt(string vtt)
    {
        // Each line holding "-->" with readable times starts a cue whose text is the following
        // non-blank lines, trimmed, joined by spaces and stripped of tags. Cues with no text are
        // dropped. For example "00:00:01.000 --> 00:00:03.500" then "<c>Hi</c>" and "there" gives
        // a cue from 1 to 3.5 seconds reading "Hi there".
        var cues = new List<Cue2>();
        if (string.IsNullOrWhiteSpace(vtt)) return cues;
        var lines = vtt.Replace("\r\n", "\n").Split('\n');
        for (int i = 0; i < lines.Length; i++)
        {
            if (!lines[i].Contains("-->")) continue;
            if (!TryParseTimeline(lines[i], out var start, out var end)) continue;
            var text = new StringBuilder();
            // The inner loop moves i past the cue text; the outer loop's increment then steps over
            // the blank line.
            for (i++; i < lines.Length && lines[i].Trim().Length > 0; i++)
            {
                if (text.Length > 0) text.Append(' ');
                text.Append(System.Text.RegularExpressions.Regex.Replace(lines[i].Trim(), "<[^>]+>", ""));
            }
            if (text.Length > 0) cues.Add(new Cue2(start, end, text.ToString()));
        }
        return cues;
    }

    /// <summary>"start --> end" with times as hh:mm:ss.fff, mm:ss.fff or seconds.</summary>
    private static bool TryParseTimeline(string? timeline, out double start, out double end)
    {
        start = end = 0;
        if (string.IsNullOrWhiteSpace(timeline)) return false;
        var parts = timeline.Split("-->", StringSplitOptions.TrimEntries);
        // Text without "-->" is not a timeline.
        if (parts.Length < 2) return false;
        // Only the first word after "-->" is used, so cue settings such as "align:start" after the
        // end time are ignored.
        var endText = parts[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).FirstOrDefault() ?? "";
        return TryParseTime(parts[0], out start) && TryParseTime(endText, out end);
    }

    /// <summary>
    /// Commas become dots, so "00:00:01,500" reads as 1.5 seconds. A plain number is taken as
    /// seconds; otherwise each colon part is folded as total * 60 + part, so "01:02:03.5" gives (1
    /// * 60 + 2) * 60 + 3.5 = 3723.5. Any unreadable part fails.
    /// </summary>
    private static bool TryParseTime(string text, out double seconds)
    {
        seconds = 0;
        text = text.Trim().Replace(',', '.');
        if (double.TryParse(text, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out seconds))
            return true;
        var parts = text.Split(':');
        double total = 0;
        foreach (var p in parts)
        {
            if (!double.TryParse(p, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v))
                return false;
            total = total * 60 + v;
        }
        seconds = total;
        // A single part would already have parsed as a number above, so a one-part text reaching
        // here is not a time.
        return parts.Length > 1;
    }

    /// <summary>Translations of the subtitle lines into the native language, in the same order.</summary>
    public async Task<List<string>> TranlateSubtitle(string lessonUid, List<string> texts)
    {
        // No texts means no translator call.
        if (texts == null || texts.Count == 0) return new List<string>();
        try
        {
            // The translator is created for the channel in AppSettings; the native and target
            // languages are passed in that order, as in TryGetNativeAsync.
            var translator = _translatorFactory.Create(null, null, AppSettings.TranslatorChannel);
            var result = await translator.TranslateBatchAsync(lessonUid, texts, AppSettings.LangNative, AppSettings.LangTarget);
            return result?.ToList() ?? new List<string>();
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException)
        {
            // Logged HTTP and invalid-operation failures give an empty list, so a caller gets
            // fewer lines than it sent; other exceptions propagate.
            LogHelper.Error("TranlateSubtitle: " + ex.Message);
            return new List<string>();
        }
    }

    /// <summary>
    /// An empty text gives no tokens without calling the segmenter.
    /// </summary>
    public IReadOnlyList<SegmentToken> GetTokens(string text)
        => string.IsNullOrEmpty(text) ? [] : _segmenter.Tokenize(AppSettings.LangTarget, text);

    /// <summary>Hands the video page its payload (cues, tokens, translations) as Base64 JSON.</summary>
    public async Task RequestLoadAsync(object payload)
    {
        // With no listener the payload is dropped.
        if (payload == null || JsRequested == null) return;
        var json = JsonSerializer.Serialize(payload);
        // Base64 keeps quotes and line breaks in the JSON from breaking the single-quoted script
        // argument.
        var b64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
        await JsRequested.Invoke($"window.__load64('{b64}')");
    }

    #endregion

    #region Lookup, grades, senses

    /// <summary>
    /// Dictionary entry of a word (server lookup). With showDict the meaning and definition are
    /// shown under the reading text. Never null: a failed lookup gives an empty entry.
    /// </summary>
    public async Task<DictEntry> LookupAndShowAsync(string query, bool showDict, int s = 0, int e = 0)
    {
        var langTarget = AppSettings.LangTarget;
        var langNative = AppSettings.LangNative;
        DictEntry? entry = null;
        if (!string.IsNullOrWhiteSpace(query))
        {
            try
            {
                // Only HTTP failures are caught; they are logged and fall through to the empty
                // entry.
                entry = await _extras.LookupAsync(query.Trim(), langTarget, langNative);
            }
            catch (HttpRequestException ex)
            {
                LogHelper.Error("LookupAndShowAsync: " + ex.Message);
            }
        }
        entry ??= DictEntry.Empty(langTarget, langNative, displaySurface: query ?? "", lemma: query ?? "");
        // When the lookup gave no lexeme key, the first segmented token of the query that has one
        // supplies it.
        if (string.IsNullOrEmpty(entry.LexemeKey))
        {
            var token = GetTokens(query ?? "").FirstOrDefault(t => !string.IsNullOrEmpty(t.LexemeKey));
            if (token != null) entry.LexemeKey = token.LexemeKey!;
        }

        if (showDict)
        {
            // Only the first sense is shown; an entry with no senses clears both fields.
            var sense = entry.Senses.FirstOrDefault();
            Native = sense?.Meaning ?? "";
            Explanation = sense?.Definition ?? "";
        }
        return entry;
    }

    public bool TryGetGrade(string lexemeKey, out int grade)
    {
        // Empty keys are never found; grade is 0 when the key is missing.
        grade = 0;
        return !string.IsNullOrEmpty(lexemeKey) && _gradeMap.TryGetValue(lexemeKey, out grade);
    }

    public Task SetLessonGradeMap(Dictionary<string, int> grades)
    {
        // Copied into a new ordinal map, so later changes to the caller's dictionary do not affect
        // it; null gives an empty map.
        _gradeMap = grades != null ? new Dictionary<string, int>(grades, StringComparer.Ordinal) : new(StringComparer.Ordinal);
        return Task.CompletedTask;
    }

    /// <summary>
    /// Sends the saved cloze grades to every open view, so the words of those grades are masked
    /// once the grade map is known.
    /// </summary>
    public Task CheckMaskAsync()
    {
        // MaskAgain to MaskEasy map to grades 1 to 4; with MaskAgain and MaskGood on, the message
        // carries [1, 3].
        var grades = new List<int>();
        if (AppSettings.MaskAgain) grades.Add(1);
        if (AppSettings.MaskHard) grades.Add(2);
        if (AppSettings.MaskGood) grades.Add(3);
        if (AppSettings.MaskEasy) grades.Add(4);
        WeakReferenceMessenger.Default.Send(new MaskGradesChangedMessage(grades));
        return Task.CompletedTask;
    }

    /// <summary>Stores a lexeme's grade (the key sent by the page) on the server.</summary>
    public async Task SetGradeAsync(string lessonItemUid, int grade, string lessonUid, string text)
    {
        // The first parameter holds the lexeme key; it keys both the upload and _gradeMap.
        var lexemeKey = lessonItemUid;
        lessonUid ??= CurrentLesson?.LessonUid;
        var ok = await _lexemeGradeApi.UpsertAsync(lexemeKey, grade, lessonUid, text, null, null);
        // The local map changes only when the upload reports success, so a failed save keeps the
        // old grade.
        if (ok) _gradeMap[lexemeKey] = grade;
    }

    /// <summary>
    /// Meaning of a word in its sentence: a saved translation for the word, else a machine
    /// translation of the surface (kept for the session).
    /// </summary>
    public async Task<string> TryGetNativeAsync(string lessonItemUid, string lexemeKey, string surface)
    {
        if (string.IsNullOrWhiteSpace(surface)) return "";
        // Keyed by lexeme key when there is one, else by the surface, so the same lexeme is
        // translated at most once per lesson unless the result is empty.
        var cacheKey = string.IsNullOrEmpty(lexemeKey) ? surface : lexemeKey;
        if (_nativeCache.TryGetValue(cacheKey, out var cached)) return cached;

        try
        {
            var translator = _translatorFactory.Create(null, null, AppSettings.TranslatorChannel);
            var native = await translator.TranslateAsync(CurrentLesson?.LessonUid, surface, AppSettings.LangNative, AppSettings.LangTarget);
            // Empty results are not cached, so the next tap tries again.
            if (!string.IsNullOrEmpty(native)) _nativeCache[cacheKey] = native;
            return native ?? "";
        }
        catch (Exception ex) when (ex is HttpRequestException or InvalidOperationException)
        {
            LogHelper.Error("TryGetNativeAsync: " + ex.Message);
            return "";
        }
    }

    /// <summary>AI explanation of a word (or phrase) in the sentence it was tapped in.</summary>
    public async Task AiLookupFromReadingAsync(string lessonItemUid, string text, string lexemeKey)
    {
        if (string.IsNullOrWhiteSpace(text) || CurrentLesson == null) return;
        // When no item matches the uid, the word is sent with no sentence.
        var sentence = _allItems.FirstOrDefault(i => i.ItemUid == lessonItemUid)?.Entity;
        // A word item made in memory from the tapped text, used as both chunks and lemma, with its
        // sentence attached for context.
        var lessonWord = new LessonItem
        {
            LessonUid = CurrentLesson.LessonUid,
            SentenceItemUid = sentence?.LessonItemUid,
            Sentence = sentence,
            ItemType = LessonItemType.Word,
            TargetChunks = text.Trim(),
            Lemma = text.Trim()
        };

        IsBusy = true;
        try
        {
            var labels = new List<string> { "Lemma", "PartofSpeech", "Definition", "Example", "Translation", "IPA" };
            var word = await _aiWordService.GenerateWordInfoAsync(CurrentLesson.LessonUid, lessonWord,
                AppSettings.LangTarget, AppSettings.LangNative, labels, AppSettings.AIModel);
            if (word == null) return;

            Native = word.NativeMeaning ?? "";
            Explanation = word.Definition ?? "";
            // The AI meaning also fills the meaning cache, so TryGetNativeAsync returns it for
            // this lexeme until the lesson changes.
            if (!string.IsNullOrEmpty(lexemeKey) && !string.IsNullOrEmpty(Native))
                _nativeCache[lexemeKey] = Native;
            if (JsRequested != null)
                await JsRequested.Invoke($"window.__setEntryNative?.({JsonSerializer.Serialize(Native)});");
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>Keeps a word sense the learner chose (local store, then upload).</summary>
    public async Task SaveSenseAsync(SaveSenseDto dto)
    {
        if (dto == null) return;
        // The lesson uid falls back to the current lesson, then to empty; below, the lemma falls
        // back to the surface, the sense index to 0 and missing texts to empty strings.
        var lessonUid = dto.LessonUid ?? CurrentLesson?.LessonUid ?? "";
        await _savedSenseService.SaveSenseAsync(new SavedSenseUpsertDto
        {
            LangTarget = AppSettings.LangTarget,
            LangNative = AppSettings.LangNative,
            LessonUid = lessonUid,
            SentenceLessonItemUid = dto.SentenceItemUid ?? "",
            LexemeKey = dto.LexemeKey,
            Surface = dto.Surface,
            Lemma = dto.Lemma ?? dto.Surface,
            SenseIndex = dto.SenseIndex ?? 0,
            SenseKey = dto.SenseKey,
            PartOfSpeech = dto.Pos,
            Meaning = dto.Meaning,
            Definition = dto.Def ?? "",
            Examples = dto.Examples.Select(x => new DictionaryExampleDto { Source = x.Source, Translation = x.Translation ?? "" }).ToList()
        }, CancellationToken.None);
    }

    #endregion

    #region Reading page

    /// <summary>
    /// The reading text put into reading.html: each sentence as words that can be tapped (lookup)
    /// and a 📢 after it to speak it.
    /// </summary>
    private string BuildReadingHtml()
    {
        // One paragraph per item that is neither a word nor a phrase. The target text is walked in
        // segmenter tokens ordered by start: gaps between tokens are copied encoded, word tokens
        // become spans carrying lexeme key, offsets, base form, surface and item uid, and other
        // tokens are written plain. In Japanese, tokens whose reading differs from the text get a
        // ruby reading.
        var sb = new StringBuilder();
        foreach (var item in _allItems.Where(i => i.ItemType != LessonItemType.Word && i.ItemType != LessonItemType.Phrase))
        {
            var uid = WebUtility.HtmlEncode(item.ItemUid);
            var text = item.Target ?? "";
            // The speaker is drawn by CSS, so it is not part of the text that is spoken or copied;
            // the 📢 after each sentence speaks it and separates the lines of a selection.
            sb.Append($"<p data-item=\"{uid}\">");
            if (!string.IsNullOrEmpty(item.Entity.Speaker))
                sb.Append($"<span class=\"sp\" data-sp=\"{WebUtility.HtmlEncode(item.Entity.Speaker)}\"></span>");

            int cursor = 0;
            foreach (var t in GetTokens(text).Where(t => !string.IsNullOrEmpty(t.Text)).OrderBy(t => t.Start))
            {
                // Tokens overlapping an earlier one or running past the text are skipped, so each
                // character is written once: of tokens [0,3) and [2,5) only the first is kept.
                if (t.Start < cursor || t.End > text.Length) continue;
                if (t.Start > cursor) sb.Append(WebUtility.HtmlEncode(text.Substring(cursor, t.Start - cursor)));
                var surface = WebUtility.HtmlEncode(t.Text);
                var shown = !string.IsNullOrEmpty(t.Reading) && t.Reading != t.Text && IsJapanese
                    ? $"<ruby>{surface}<rt>{WebUtility.HtmlEncode(t.Reading)}</rt></ruby>"
                    : surface;
                if (t.Kind == SegmentTokenKind.Word)
                {
                    sb.Append($"<span class=\"w\" data-key=\"{WebUtility.HtmlEncode(t.LexemeKey ?? "")}\" data-s=\"{t.Start}\" data-e=\"{t.End}\"");
                    sb.Append($" data-base=\"{WebUtility.HtmlEncode(t.Lemma ?? t.DictionaryForm ?? "")}\" data-text=\"{surface}\" data-item=\"{uid}\">{shown}</span>");
                }
                else
                {
                    sb.Append(shown);
                }
                // The cursor moves to the end of the token just written; text after the last token
                // is appended below.
                cursor = t.End;
            }
            if (cursor < text.Length) sb.Append(WebUtility.HtmlEncode(text.Substring(cursor)));
            // data-text carries the plain sentence, without ruby or markup, for the speaker link.
            sb.Append($"<a class=\"spk\" data-item=\"{uid}\" data-text=\"{WebUtility.HtmlEncode(text)}\">📢</a>");
            sb.Append("</p>");
        }

        return sb.ToString();
    }

    #endregion
}
