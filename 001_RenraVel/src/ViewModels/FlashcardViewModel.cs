/*
 * Runs a timed flashcard session. It loads learning items from a lesson's ids or from one of the
 * user's learning books, then orders them, filters them by item type, and passes them to a
 * FlashcardSession along with the element masks and an optional grade map. Start builds the
 * session and shows cards. Each card shows its prompt, counts down, shows its answer and counts
 * down again, then saves a history row graded by stopwatch time and queues it for upload. A run id
 * counter and one CancellationTokenSource are shared by every timer, so any step that moves on
 * voids the countdown still pending. Showing the settings panel cancels the timers; changing
 * source, order, book or item mode reloads or refilters the items.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using System.Windows.Input;
using System.Diagnostics;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;

using Zalrator.Application.Helpers;
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;

using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using Zalrator.Application.Reading;
using RenraVel.Services.Remote;

namespace RenraVel.ViewModels;

[QueryProperty(nameof(SerializedIds), "ids")]
public partial class FlashcardViewModel : ObservableObject
{
    private readonly IAnalyticsService _analytics;
    private readonly ISrsStateLocalService _srsService;
    /// <summary>
    /// Taken from the user session at construction and refreshed in ResetSource; used as the owner
    /// for book queries and history records.
    /// </summary>
    private string _userId;
	private readonly IWordSegmenter _segmenter;
    private readonly ILexemeGradeApiClient _lexemeGradeApi;

    private TTSService? _ttsService;
    /// <summary>
    /// Null until Start or a filter builds it; ShowNextAsync treats a null session as a first press
    /// of Start.
    /// </summary>
    private FlashcardSession? _session;
    /// <summary>
    /// Replaced by each StartCountdown and cancelled by every advance, Pause and Cancel, which ends
    /// the pending one-second delay.
    /// </summary>
    CancellationTokenSource? _cts;

	[ObservableProperty]
    bool isPaused;

    /// <summary>
    /// Filled by LoadMaskByGradeAsync only when mask-by-grade is on; otherwise it keeps its
    /// previous value (null at first) and is passed as is to each new session.
    /// </summary>
    Dictionary<string, int>? MaskGradeMap;
    /// <summary>
    /// Has no backing field, so OnIsPausedChanged raises its change notice.
    /// </summary>
    public string PlayPauseText => IsPaused ? "繼續" : "暫停";

    /// <summary>
    /// Raised with the new card on every Current change, again when the answer is shown, and with
    /// null on Stop so the viewer can clear.
    /// </summary>
    public event EventHandler<FlashcardDto>? HtmlChanged;
    public ObservableCollection<FlashcardElementSetting> Elements { get; set; } = [];

    /// <summary>
    /// The filtered subset of AllItems that the session walks; FilterItemsByType clears it and
    /// refills it in place.
    /// </summary>
    public List<LearningItem> LearningItems { get; set; }
    /// <summary>
    /// Every loaded item after ordering, before the item-type filter.
    /// </summary>
    public List<LearningItem> AllItems { get; set; } = [];
    private readonly ILessonItemLocalService _itemService;
    private readonly ILearningItemLocalService _learningItemService;
    private readonly ILearningBookLocalService _learningBookService;
    private readonly IFlashcardHistoryService _flashcardHistoryService;
    public ObservableCollection<LearningBook> LearningBooks { get; set; } = [];

    public List<KeyValuePair<string, int>> SourceList => Constants.FlashcarSourceOptions;
    public List<KeyValuePair<string, int>> OrderList => Constants.FlashcarOrderOptions;
    /// <summary>
    /// These labels must match the cases in OnItemModeChanged exactly; a label with no case leaves
    /// the current filter as it is.
    /// </summary>
    public List<string> ItemModeOptions { get; } = new List<string>
    {
        "全部",
        "單字",
        "片語",
        "句子"
    };

    [ObservableProperty] FlashcardDto? current;
    /// <summary>
    /// Read by ShowAnswerAsync as the key for a finished card; the card's LearningItemUid is used
    /// when it is null.
    /// </summary>
    string? _currentSrsKey;

    [ObservableProperty] private bool isAnswerShown;
    [ObservableProperty] private bool isSettingPanelVisible = true;
    [ObservableProperty] int promptSeconds = AppSettings.PromptSeconds;
    [ObservableProperty] int answerSeconds = AppSettings.AnswerSeconds;
    [ObservableProperty] FlashcardElement promptMask;
    [ObservableProperty] FlashcardElement answerMask;
    [ObservableProperty] private int promptCountdown;
    [ObservableProperty] private int answerCountdown;
    [ObservableProperty] private bool isPromptTimerActive;
    [ObservableProperty] private bool isAnswerTimerActive;
    /// <summary>
    /// Set from the "ids" navigation query parameter as a JSON array of lesson item ids, which the
    /// ThisLesson source parses on every load.
    /// </summary>
    [ObservableProperty] private string serializedIds = "[]";

    [ObservableProperty] KeyValuePair<string, int> selectedSource;
    [ObservableProperty] KeyValuePair<string, int> selectedOrder;
    [ObservableProperty] LearningBook selectedBook;
    [ObservableProperty] int cardNumber;
    [ObservableProperty] int cardCount;
    [ObservableProperty] string itemMode;
    /// <summary>
    /// Kept so a Random start can reshuffle AllItems and reapply the same filter.
    /// </summary>
    private LessonItemType _currentItemType;


    /// <summary>
    /// Throws if read before any session has been built.
    /// </summary>
    public FlashcardTemplate Template => _session!.Template;
    [ObservableProperty] bool isPromptAll;
    [ObservableProperty] bool isAnswerAll;
    [ObservableProperty] bool isBusy;

    /// <summary>
    /// Lets Start resume a paused run instead of rebuilding it; StopAsync clears it.
    /// </summary>
    private bool _isStarted;
    /// <summary>
    /// Incremented by every advance and every new countdown; a countdown that finds a value other
    /// than the one it captured stops without running its completion.
    /// </summary>
    private int _runId;
    /// <summary>
    /// Stopwatch time of the current card's prompt phase, written to history together with
    /// _answerMs.
    /// </summary>
    private int _promptMs;
    private int _answerMs;
    /// <summary>
    /// Guards ShowNextAsync and OnAnswerFinishedAsync so that a manual tap and a timer expiry
    /// cannot both record and advance the same card.
    /// </summary>
    private bool _isAdvancing;

    public ICommand StartCommand { get; }
    public ICommand PlayAudioCommand { get; }

    /// <summary>
    /// Resolved once, when the instance is built, from the TTS provider and target language
    /// settings; every playback here uses it.
    /// </summary>
    private string _targetVoice = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, AppSettings.LangTarget).Value;
    /// <summary>
    /// One stopwatch times both phases: ShowAnswerAsync stops it to get the prompt time and
    /// restarts it for the answer time.
    /// </summary>
    private readonly Stopwatch _sw = new();

    /// <summary>
    /// Services arrive through dependency injection. Setting the book, source and order at the end
    /// fires their change handlers, which start item loads.
    /// </summary>
    public FlashcardViewModel(
        IAnalyticsService analytics,
        ILessonItemLocalService itemService,
        ILearningItemLocalService learningItemService,
        ILearningBookLocalService learningBookService,
        IFlashcardHistoryService flashcardHistoryService,
        TTSService ttsService,
        ISrsStateLocalService srs,
		IWordSegmenter segmenter,
        ILexemeGradeApiClient lexemeGradeApi
        )
    {
        _analytics = analytics;
        _itemService = itemService;
        _learningItemService = learningItemService;
        _learningBookService = learningBookService;
        _flashcardHistoryService = flashcardHistoryService;

        _ttsService = ttsService;
        _srsService = srs;
		_segmenter = segmenter;
        _lexemeGradeApi = lexemeGradeApi;
        _userId = UserSession.Instance.UserId;

        StartCommand = new AsyncRelayCommand(ToStartCommand);
        PlayAudioCommand = new AsyncRelayCommand(ToPlayAudioCommand);

        PromptSeconds = AppSettings.PromptSeconds;
        AnswerSeconds = AppSettings.AnswerSeconds;
        // The masks are stored as ints in settings and cast back here.
        PromptMask = (FlashcardElement)AppSettings.PromptMask;
        AnswerMask = (FlashcardElement)AppSettings.AnswerMask;

        // Must run after the masks are set, because the element rows are ticked from them.
        InitializeElementSettings();

        // The books are fetched on a worker thread and waited for, so the list is filled before
        // the first book is picked below.
        Task.Run(async () =>
        {
            foreach (var bk in await _learningBookService.GetListAsync(_userId, AppSettings.LangTarget))
            {
                LearningBooks.Add(bk);
            }
        }).Wait();
        if (LearningBooks.Count > 0)
        {
            SelectedBook = LearningBooks[0];
        }

        // Created before the source and order are set, because those setters start loads whose
        // filter step fills this list in place.
        LearningItems = [];
        AllItems = [];
        // If no option matches the saved value, the default pair is used. Setting the source
        // starts a load; the order setter's load is dropped while that one is still busy.
        SelectedSource = Constants.FlashcarSourceOptions.FirstOrDefault(fs => fs.Value == AppSettings.FlashcardSource);
        SelectedOrder = Constants.FlashcarOrderOptions.FirstOrDefault(fs => fs.Value == AppSettings.FlashcardOrder);

    }

    /// <summary>
    /// If no book has lbUid, SelectedBook becomes null and the book source loads nothing. If
    /// sourceType equals the current source, its setter raises no change, so a reload comes only
    /// from the book change, and only when the source is the book.
    /// </summary>
    public async Task ResetSource(FlashcardSourceType sourceType,string lbUid)
    {
        // The view model lives as long as the app: the books are the signed-in user's, as they are now.
        _userId = UserSession.Instance.UserId;
        var books = await _learningBookService.GetListAsync(_userId, AppSettings.LangTarget);
        LearningBooks.Clear();
        foreach (var bk in books)
            LearningBooks.Add(bk);
        // The book is set first, so the load that either change starts reads the new book.
        SelectedBook = LearningBooks.FirstOrDefault(b => b.LBUid == lbUid);
        SelectedSource = Constants.FlashcarSourceOptions.FirstOrDefault(fs => fs.Value == (int)sourceType);
    }

    /// <summary>
    /// Builds one row per FlashcardElement value except None and ticks prompt and answer from the
    /// current masks; FromSettings later folds the rows back into masks.
    /// </summary>
    private void InitializeElementSettings()
    {
        Elements = new ObservableCollection<FlashcardElementSetting>();

        foreach (FlashcardElement element in Enum.GetValues(typeof(FlashcardElement)))
        {
            if (element == FlashcardElement.None)
                continue;

            Elements.Add(new FlashcardElementSetting
            {
                Element = element,
                Source = GetSource(element),
                IsPrompt = promptMask.HasFlag(element),
                IsAnswer = answerMask.HasFlag(element)
            });
        }
    }
    /// <summary>
    /// Native, Target, Audio and Image come from the item; every other element is labelled as
    /// coming from the word.
    /// </summary>
    private string GetSource(FlashcardElement element)
    {
        return element switch
        {
            FlashcardElement.Native
            or FlashcardElement.Target or FlashcardElement.Audio
            or FlashcardElement.Image => "Item",
            _ => "Word",// others
        };
    }

    /// <summary>
    /// Reloads AllItems for the selected source, orders them, refreshes the grade map and reapplies
    /// the item-mode filter, which rebuilds the session. A call made while another load is running
    /// returns at once and is not queued.
    /// </summary>
    [RelayCommand]
    public async Task LoadItemsAsync(CancellationToken ct = default)
    {
        if (IsBusy)
        {
            return;
        }
        IsBusy = true;

        try
        {
            string langNative = AppSettings.LangNative;
            FlashcardSourceType sourceType = (FlashcardSourceType)SelectedSource.Value;
            switch (sourceType)
            {
                case FlashcardSourceType.ThisLesson:
                    // For example, ["a","b"] gives two ids. An empty or unreadable parameter
                    // clears AllItems and returns before filtering, so LearningItems and the
                    // session keep their previous contents.
                    var ids = SafeDeserializeStringList(SerializedIds);
                    if (ids.Count == 0)
                    {
                        AllItems.Clear();
                        return;
                    }
                    string langTarget = AppSettings.LangTarget;
					List<LessonItem> items = await _itemService.GetListWithSourcesAsync(ids, langTarget, langNative, ct);
					// Lesson items with an empty Target are dropped. Each remaining one is wrapped
					// as an unsaved LearningItem with a fresh uid and no book, and keeps the
					// lesson item as its source entity.
					AllItems = items.Where(li => li.Target != "").Select(li => new LearningItem
					{
						LearningItemUid = Guid.NewGuid().ToString(),
						UserId = _userId,
						TargetLang = langTarget,
						LBUid = string.Empty,
						SourceTable = "LessonItem",
						SourceId = li.LessonItemUid,
						SourceType = (int)li.ItemType,
						SourceEntity = li,
						UpdatedAt = li.UpdatedAt
					}).ToList();
					// Setting the backing field does not run OnItemModeChanged yet; the filter and
					// the change notice follow after ordering, below.
					if (string.IsNullOrEmpty(ItemMode))
					{
						itemMode = "單字";
					}

                    break;
                // A null book returns with AllItems unchanged.
                case FlashcardSourceType.MyLearningBook:
                    if (SelectedBook == null)
                    {
                        return;
                    }
                    AllItems = await _learningItemService.GetListByUserBookAsync(SelectedBook.LBUid, langNative, ct);
                    break;
            }

            AllItems = ApplyOrder(AllItems);
            // Loaded before the filter, so the session the filter builds receives the new map.
            await LoadMaskByGradeAsync();
            // Called directly because ItemMode may be unchanged, in which case its setter would
            // not rerun the filter.
            OnItemModeChanged(ItemMode);
            OnPropertyChanged(nameof(ItemMode));
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Parses the parameter as a JSON string array, trims each entry and drops blank ones.
    /// Whitespace input, JSON null and any parse failure all give an empty list, and so does a bare
    /// id that is not JSON.
    /// </summary>
    private static List<string> SafeDeserializeStringList(string jsonOrSingle)
    {
        if (string.IsNullOrWhiteSpace(jsonOrSingle))
            return new();

        try
        {
            var lst = JsonSerializer.Deserialize<List<string>>(jsonOrSingle);
            return lst?
                .Where(s => !string.IsNullOrWhiteSpace(s))
                .Select(s => s.Trim())
                .ToList() ?? new();
        }
        catch
        {
            // 容錯（避免 nav param 格式異常整個爆掉）
            return new();
        }
    }

    /// <summary>
    /// TimeDesc puts the newest UpdatedAt first, Random sorts on random keys, and every other
    /// value, including unknown ones, puts the oldest first.
    /// </summary>
    private List<LearningItem> ApplyOrder(List<LearningItem> items)
    {
        FlashcardOrderType orderType = (FlashcardOrderType)SelectedOrder.Value;
        switch (orderType)
        {
            case FlashcardOrderType.TimeDesc:
                return items.OrderByDescending(x => x.UpdatedAt).ToList();
            case FlashcardOrderType.Random:
                Random rnd = new();
                return items.OrderBy(x => rnd.Next()).ToList();
        }
        return items.OrderBy(x => x.UpdatedAt).ToList();
    }

    /// <summary>
    /// Collects the source's item ids and asks the grade API for a map, which the next session
    /// receives. When the feature is off, no book is selected or there are no ids, the previous map
    /// is kept.
    /// </summary>
    private async Task LoadMaskByGradeAsync(CancellationToken ct = default)
    {
        if (!AppSettings.MaskByGradeEnabled)
        {
            return;
        }
        // 1) 收集 lessonItemIds
        var lessonItemIds = new List<string>();
        FlashcardSourceType sourceType = (FlashcardSourceType)SelectedSource.Value;
        switch (sourceType)
        {
            case FlashcardSourceType.ThisLesson:
                // Ids are de-duplicated ignoring case.
                lessonItemIds = SafeDeserializeStringList(SerializedIds)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                break;

            case FlashcardSourceType.MyLearningBook:
                if (SelectedBook == null)
                {
                    return;
                }
                string langNative = AppSettings.LangNative;
                // Rereads the book's items instead of using AllItems, and takes each item's
                // SourceId as a lesson item id.
                var bookItems = await _learningItemService.GetListByUserBookAsync(SelectedBook.LBUid, langNative, ct);
                lessonItemIds = bookItems
                    .Select(x => x.SourceId)
                    .Where(x => !string.IsNullOrWhiteSpace(x))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToList();
                break;
        }
        if (lessonItemIds.Count == 0)
        {
            return;
        }

        var map =  await _lexemeGradeApi.GetSrsMapByLessonItemsAsync(AppSettings.LangTarget,lessonItemIds,AppSettings.GlobalColor,ct);

        MaskGradeMap = map;
    }

    /// <summary>
    /// Resumes a paused run; otherwise it builds a new session from the current settings and shows
    /// the first card.
    /// </summary>
    public async Task ToStartCommand()
    {
        if (IsPaused && _isStarted)
        {
            await ResumeAsync();
            return; // ✅ resume 後直接 return，不要再 Start
        }

        // Not awaited, but Initialize contains no await, so its whole body runs before the next
        // line and the session exists.
        Initialize();

        // Random order reshuffles on every start. The filter then rebuilds the session from the
        // shuffled list, replacing the one Initialize made.
        if (SelectedOrder.Value == (int)FlashcardOrderType.Random)
        {
            Random rnd = new();
            AllItems = AllItems.OrderBy(x => rnd.Next()).ToList();
            FilterItemsByType(_currentItemType, ItemMode);
        }

        _isStarted = true;
        await ShowNextCardAsync();
    }

    /// <summary>
    /// Saves the timer seconds and the masks folded from the element rows, builds a session over
    /// LearningItems with the current grade map, resets the counter and hides the panel. The first
    /// start with at least one card sends one analytics event and sets a flag so it is not sent
    /// again.
    /// </summary>
    private async Task Initialize()
    {
        AppSettings.PromptSeconds = PromptSeconds;
        AppSettings.AnswerSeconds = AnswerSeconds;
        FromSettings();
        // The backing fields already hold what FromSettings just set through the properties.
        AppSettings.PromptMask = (int)promptMask;
        AppSettings.AnswerMask = (int)answerMask;
        var template = new FlashcardTemplate
        {
            PromptSeconds = PromptSeconds,
            AnswerSeconds = AnswerSeconds,
            PromptMask = PromptMask,
            AnswerMask = AnswerMask
        };

        _session = new(template, LearningItems, _segmenter, MaskGradeMap);
        CardNumber = 0;
        CardCount = LearningItems.Count;
        IsSettingPanelVisible = false;
		if (CardCount > 0 && !AppSettings.FirstLearningSuccess)
		{
			_analytics.Track("first_learning_success", new Dictionary<string, object>
			{
				["mode"] = "flashcard"
			});
			AppSettings.FirstLearningSuccess = true;
		}
	}

    /// <summary>
    /// Plays the current card's target text with the target voice; does nothing when there is no
    /// card.
    /// </summary>
    public async Task ToPlayAudioCommand()
    {
        if (Current == null)
        {
            return;
        }
        await _ttsService!.PlayTextAsync(Current.LessonUid, AppSettings.TtsProvider, Current.Target, _targetVoice, false, 100, 1, 0, true);
    }

    /// <summary>
    /// Manual next. With no session it acts as Start. Otherwise it voids pending timers, records
    /// the card if its answer was showing, and advances.
    /// </summary>
    [RelayCommand]
    public async Task ShowNextAsync(CancellationToken ct = default)
    {
        if (_session == null)
        {
            await ToStartCommand();               // 第一次進來：等同開始
            if (_session == null) return;
        }
        if (_isAdvancing) return;                 // ✅ 第二道防線
        _isAdvancing = true;

        try
        {
            _runId++;
            _cts?.Cancel();
            _sw.Stop();
            // The stopwatch was restarted when the answer appeared, so this is the answer time;
            // pressing next during the prompt records nothing.
            _answerMs = (int)_sw.Elapsed.TotalMilliseconds;
            // 2) ✅ 記錄反應時間（只在顯示答案狀態時才記錄）
            if (Current != null && !IsSettingPanelVisible && IsAnswerShown)
            {
                await SaveHistoryAndEnqueueAsync(Current.LearningItemUid, _promptMs, _answerMs, ct);
            }

            // 3) 換下一張
            if (!IsSettingPanelVisible)
            {
                // A visible panel means the run has ended, so no card is drawn.
                await ShowNextCardAsync();
            }
        }
        finally
        {
            _isAdvancing = false;
        }
    }

    /// <summary>
    /// Draws the next card and runs its prompt phase. It plays audio when the prompt mask has
    /// Audio, then counts down PromptSeconds before the answer, or shows the answer at once when
    /// the seconds are zero or less. Running out of cards shows the panel, which cancels the
    /// timers.
    /// </summary>
    private async Task ShowNextCardAsync(CancellationToken ct = default)
    {
        _runId++;                 // 讓上一輪倒數/延遲回呼作廢
        _cts?.Cancel();
        // Reset rather than only stopped, so the new card's prompt time starts from zero.
        _sw.Reset();
        if (!_session!.HasNext || IsSettingPanelVisible)
        {
            IsSettingPanelVisible = true;
            return;
        }
        var next = _session?.Next();
        if (next == null)
        {
            IsSettingPanelVisible = true;
            return;
        }
        _sw.Start();
        CardNumber = _session!.Number;
        IsAnswerShown = false;
        Current = next;

        // The stopwatch is already running, so the prompt time includes however long this playback
        // call takes.
        if (FlashcardElementHelper.Has(_session.Template.PromptMask, FlashcardElement.Audio))
        {
            await _ttsService!.PlayTextAsync(Current.LessonUid, AppSettings.TtsProvider, Current.Target, _targetVoice, false, 100, 1, 0, true);
        }

        if (_session.Template.PromptSeconds > 0)
        {
            PromptCountdown = _session.Template.PromptSeconds;
            IsPromptTimerActive = true;

            // Not awaited: the countdown runs in the background while this method returns, and its
            // callback does nothing once the panel is shown.
            StartCountdown(PromptCountdown, async () =>
            {
                if (!IsSettingPanelVisible)
                {
                    await ShowAnswerAsync();
                }
            });

        }
        else
        {
            await ShowAnswerAsync();
        }
    }

    /// <summary>
    /// Ends the prompt phase and shows the answer. It stores the prompt time, raises HtmlChanged,
    /// plays audio when the answer mask has Audio, then counts down AnswerSeconds or finishes the
    /// card at once.
    /// </summary>
    private async Task ShowAnswerAsync()
    {
        // 量 prompt 停留時間
        _sw.Stop();
        // Taken before the panel check, so the prompt time is stored even when no answer is shown.
        _promptMs = (int)_sw.Elapsed.TotalMilliseconds;

        if (IsSettingPanelVisible || Current == null)
            return;

        // 進入 answer：重新量 answer 停留時間
        _sw.Restart();

        IsAnswerShown = true;
        HtmlChanged?.Invoke(this, Current);

        if (FlashcardElementHelper.Has(_session.Template.AnswerMask, FlashcardElement.Audio))
        {
            await _ttsService!.PlayTextAsync(Current.LessonUid, AppSettings.TtsProvider, Current.Target, _targetVoice, false, 100, 1, 0, true);
        }

        // Start answer countdown (optional)
        if (_session.Template.AnswerSeconds > 0)
        {
            AnswerCountdown = _session.Template.AnswerSeconds;
            IsAnswerTimerActive = true;

            // When this countdown runs out, the card is finished and recorded, which moves on to
            // the next card.
            StartCountdown(AnswerCountdown, async () =>
            {
                if (!IsSettingPanelVisible)
                {
                    await OnAnswerFinishedAsync(_currentSrsKey ?? Current.LearningItemUid);
                }
            });
        }

        // ✅ 如果不想秀答案，直接自動下一張
        if (_session.Template.AnswerSeconds <= 0 && !IsSettingPanelVisible)
        {
            await OnAnswerFinishedAsync(_currentSrsKey ?? Current.LearningItemUid);
        }
    }

	/// <summary>
	/// Finishes a card after its answer phase: it stores the answer time, saves history, then shows
	/// the next card or, after the last card, the settings panel. The guard is cleared before the
	/// next card is drawn, so that card's own callbacks can finish it later.
	/// </summary>
	async Task OnAnswerFinishedAsync(string key, CancellationToken ct = default)
    {
        if (_isAdvancing) return;
        _isAdvancing = true;

        bool shouldShowNext = false;
		try
		{
			// ✅ 你原本寫的：計算反應時間 + SaveHistory/It
			_sw.Stop();
			_answerMs = (int)_sw.Elapsed.TotalMilliseconds;

            if (!IsSettingPanelVisible && Current != null)
            {
                await SaveHistoryAndEnqueueAsync(key ?? Current.LearningItemUid, _promptMs, _answerMs, ct);
                // ✅ 自動跳下一張（手動模式）
                shouldShowNext = _session.HasNext;
                if (!shouldShowNext) IsSettingPanelVisible = true;
            }
		}
        catch (Exception ex)
        {
            // A failed save is logged and the run stays on this card.
            Helpers.LogHelper.Error($"OnAnswerFinishedAsync error: {ex}");
            shouldShowNext = false;
        }
		finally
		{
            _isAdvancing = false;
        }

        if (shouldShowNext)
            await ShowNextCardAsync();
    }

    /// <summary>
    /// 傳回毫秒數與熟識值
    /// </summary>
    (int, FsrsGrade) GetGrade()
    {
        // Ten seconds or more keeps this default, the same grade as a slow answer below.
        FsrsGrade grade = FsrsGrade.Again;
        // The stopwatch value is in milliseconds; for example 2500 ms falls below 3000 and gives
        // Easy.
        int elapsedSeconds = (int)_sw.ElapsedMilliseconds;

        // The resulting ranges are: below 3000 ms Easy, 3000 to 4999 ms Good, and 5000 ms or more
        // Again. For example, 4200 ms gives Good.
        if (elapsedSeconds < 1000)
        {
            grade = FsrsGrade.Easy;
        }
        else if (elapsedSeconds < 3000)
        {
            grade = FsrsGrade.Easy;
        }
        else if (elapsedSeconds < 5000)
        {
            grade = FsrsGrade.Good;
        }
        else if (elapsedSeconds < 5000)
        {
            grade = FsrsGrade.Hard;
        }
        else if (elapsedSeconds < 10000)
        {
            grade = FsrsGrade.Again;
        }
        return (elapsedSeconds, grade);
    }

    /// <summary>
    /// Records one history row for the card and queues it for upload. The grade and duration come
    /// from the stopwatch, which callers stop at the end of the answer phase; the prompt and answer
    /// times come from the arguments.
    /// </summary>
    private async Task SaveHistoryAndEnqueueAsync(string learningItemUid, int promptMs, int answerMs, CancellationToken ct = default)
    {
        (int elapsedSeconds, FsrsGrade grade) = GetGrade();


        // The root is the part before the first '|'; an id without '|' is its own root.
        var rootId = learningItemUid.Split('|')[0];

        var historyUid = await _flashcardHistoryService.RecordAsync(new FlashcardHistoryCreateDto
        {
            UserId = _userId,

            SourceTable = "LearningItem",
            SourceRootId = rootId,
            SourceId = learningItemUid,

            SessionType = "Flashcard",
            Grade = grade,

            PromptMask = promptMask,
            AnswerMask = answerMask,

            DurationMs = elapsedSeconds, // 你原本「答案時間 秒數」就當整張耗時
            PromptMs = promptMs,
            AnswerMs = answerMs,

            Score = GetScore(elapsedSeconds / 1000),

            StateBeforeJson = "",
            StateAfterJson = ""
        });
        // The upload key puts the table name in front of the item id.
        await _srsService.EnqueueUploadAsync(historyUid, "LearningItem:" + learningItemUid, ct);
    }

    /// <summary>
    /// Takes whole seconds: 6 gives 0, 4 gives 0.3, and 3 or less gives 0.5. The caller divides
    /// milliseconds by 1000 with integer division, so 5999 ms becomes 5 and scores 0.3.
    /// </summary>
    private double GetScore(int elapsedSeconds)
    {
        if (elapsedSeconds > 5)
        {
            return 0; 
        }
        else if (elapsedSeconds > 3)
        {
            return 0.3;
        }
        return 0.5;
    }

	/// <summary>
	/// Updates the visible countdown once per second on the main thread, then runs the callback on
	/// the main thread at zero, unless the countdown was paused, cancelled or superseded first.
	/// Each call replaces _cts and bumps _runId, which voids any earlier countdown.
	/// </summary>
	private async Task StartCountdown(int seconds, Func<Task> onCompleteAsync)
	{
        try
        {
            _runId++;
            var myRunId = _runId;

            _cts?.Cancel();
            _cts = new();               // ✅ 每次新建（最穩）
            var token = _cts.Token;
            // Clears the pause flag so a countdown started by Resume is not stopped on its first
            // check.
            IsPaused = false;

            for (int i = seconds; i > 0; i--)
            {
                // Pause also cancels the token; the flag check catches a pause that lands between
                // ticks.
                if (IsPaused || token.IsCancellationRequested)
                    return;

                if (myRunId != _runId)  // ✅ 本輪已作廢，直接結束
                    return;

                // 更新 UI 倒數變數
                await MainThread.InvokeOnMainThreadAsync(() =>
                {
                    // The phase decides which counter shows the seconds. Pausing during the second
                    // tick of a 5-second prompt leaves 4, and Resume then counts 4 more seconds.
                    if (IsAnswerShown)
                        AnswerCountdown = i;
                    else
                        PromptCountdown = i;
                });

                try
                {
                    await Task.Delay(1000, token);
                }
                catch (TaskCanceledException)
                {
                    return;
                }
            }

            // ✅ 最後防線：倒數結束但已被 cancel/run 作廢，就不要執行 onComplete
            if (!token.IsCancellationRequested && myRunId == _runId)
                await MainThread.InvokeOnMainThreadAsync(async () => await onCompleteAsync());
        }
        catch (Exception ex)
        {
            LogHelper.Error($"FlashcardViewModel.StartCountdown:\n{ex}");
        }
	}

    /// <summary>
    /// Freezes the stopwatch and cancels the countdown; the countdown property keeps the remaining
    /// seconds for ResumeAsync.
    /// </summary>
    public void Pause()
    {
        _sw.Stop();
        _cts?.Cancel();
        IsPaused = true;
    }

    [RelayCommand]
    public async Task TogglePauseResumeAsync()
    {
        // With no card there is nothing to pause or resume.
        if (Current == null) return;

        if (IsPaused)
            await ResumeAsync();
        else
            Pause();
    }

    /// <summary>
    /// Ends the run: cancels the timers, ends the session and clears the viewer.
    /// </summary>
    [RelayCommand]
    public async Task StopAsync()
    {
        _sw.Reset();
        Cancel(); // 會把 cts cancel + Timer 關掉 + IsSettingPanelVisible=true
        IsPaused = true;    // ✅ 用來驅動 UI Button 文案
        // A stopped run is over: the next Start builds a new one instead of resuming.
        _isStarted = false;
        _session?.Stop();
        CardNumber = 0;
        HtmlChanged?.Invoke(this, null);   // ✅ viewer Reset
        IsSettingPanelVisible = true;
    }

    /// <summary>
    /// Continues the paused phase from the countdown value left by the last tick; a zero countdown
    /// finishes the phase at once. It needs a card, a paused state and a hidden panel. Its finish
    /// callback keys the card by LearningItemUid alone.
    /// </summary>
    [RelayCommand]
    public async Task ResumeAsync()
    {
        if (!IsPaused) return;
        if (Current == null) return;
        if (IsSettingPanelVisible) return;

        IsPaused = false;
        // Start rather than Restart, so the phase time keeps what was measured before the pause.
        _sw.Start();

        if (IsAnswerShown)
        {
            IsAnswerTimerActive = true;
            if (AnswerCountdown > 0)
            {
                StartCountdown(AnswerCountdown, async () =>
                {
                    if (!IsSettingPanelVisible)
                    {
                        await OnAnswerFinishedAsync(Current.LearningItemUid);
                    }
                });
            }
            else
            {
                await OnAnswerFinishedAsync(Current.LearningItemUid);
            }
        }
        else 
        {
            IsPromptTimerActive = true;
            if (PromptCountdown > 0)
            {
                StartCountdown(PromptCountdown, async () =>
                {
                    if (!IsSettingPanelVisible)
                    {
                        await ShowAnswerAsync();
                    }
                });
            }           
            else
            {
                await ShowAnswerAsync();
            }
        }
    }

    /// <summary>
    /// Setting the panel visible re-enters Cancel once through OnIsSettingPanelVisibleChanged; the
    /// inner call finds the value already true, so it goes no deeper.
    /// </summary>
    public void Cancel()
    {
        IsSettingPanelVisible = true;
        _sw.Stop();
        _cts?.Cancel();
        IsPromptTimerActive = false;
        IsAnswerTimerActive = false;
    }

    /// <summary>
    /// ORs the Element of every row the selector accepts, starting from None. For example, selected
    /// rows Target and Audio give Target | Audio, and no selected rows give None.
    /// </summary>
    public static FlashcardElement ToMask(IEnumerable<FlashcardElementSetting> elements,Func<FlashcardElementSetting,bool> selector)
    {
        return elements.Where(selector).Aggregate(FlashcardElement.None, (mask, s) => mask | s.Element);
    }

	/// <summary>
	/// Folds the element rows into the two masks; ToSettings does the reverse.
	/// </summary>
	public void FromSettings()
	{
		PromptMask = ToMask(Elements, s => s.IsPrompt);
		AnswerMask = ToMask(Elements, s => s.IsAnswer);
	}

	/// <summary>
	/// Overwrites each row's ticks from the masks.
	/// </summary>
	public void ToSettings()
	{
		foreach (var item in Elements)
		{
			item.IsPrompt = PromptMask.HasFlag(item.Element);
			item.IsAnswer = AnswerMask.HasFlag(item.Element);
		}
	}

	[RelayCommand]
	public void ToggleSettingPanel()
    {
        // Showing the panel cancels the run through its change handler; hiding it starts nothing.
        IsSettingPanelVisible = !IsSettingPanelVisible;
    }

    /// <summary>
    /// With no loaded items it returns before touching LearningItems, so the earlier list and
    /// session stay.
    /// </summary>
    public void FilterItemsByType(LessonItemType itemType,string itemMode)
    {
        if (AllItems == null || AllItems.Count == 0) return;

        // An empty mode keeps every item whatever itemType is; otherwise only items whose
        // SourceType equals the type are kept.
        var filtered = AllItems.Where(x => x.SourceType == (int)itemType || itemMode == "").ToList();
        LearningItems.Clear();
        foreach (var item in filtered)
        {
            LearningItems.Add(item);
        }
        // Filtering resets the card position and rebuilds the session with the current settings,
        // so any run in progress starts over; the panel, the saved settings and the analytics
        // event are left to Start.
        CardCount = LearningItems.Count;
        CardNumber = 0;

        _session = new(new FlashcardTemplate { PromptSeconds = PromptSeconds, AnswerSeconds = AnswerSeconds, PromptMask = PromptMask, AnswerMask = AnswerMask }, LearningItems, _segmenter, MaskGradeMap);
    }
    /// <summary>
    /// Raised by ShowFlashcardSettingPopup so the view can open its popup.
    /// </summary>
    public event EventHandler? RequestShowFlashcardSettingPopup;

    [RelayCommand]
    private void ShowFlashcardSettingPopup()
    {
        RequestShowFlashcardSettingPopup?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Builds a lexeme key from the current card's target text, for words and phrases only; other
    /// item types give null. Current must not be null.
    /// </summary>
    private string MakeLexemeKey()
    {
        // 兼容你系統：word -> Target，phrase -> Target
        if (Current.ItemType != LessonItemType.Word && Current.ItemType != LessonItemType.Phrase)
            return null;

        return LexemeHelper.MakeLexemeKey(
            lang: AppSettings.LangTarget,
            surface: Current.Target
        );
    }

    partial void OnIsPausedChanged(bool value)
    {
        OnPropertyChanged(nameof(PlayPauseText));
    }

    partial void OnCurrentChanged(FlashcardDto? oldValue, FlashcardDto? newValue)
    {
        HtmlChanged?.Invoke(this, newValue);
    }

    /// <summary>
    /// Every path that shows the panel stops the stopwatch and the timers through Cancel.
    /// </summary>
    partial void OnIsSettingPanelVisibleChanged(bool oldValue, bool newValue)
    {
        if (newValue)
        {
            Cancel();
        }
    }

    /// <summary>
    /// Starts a load without awaiting it; the IsBusy guard drops it if a load is already running.
    /// </summary>
    [RelayCommand]
    partial void OnSelectedSourceChanged(KeyValuePair<string, int> value)
    {
        LoadItemsAsync();
    }

    /// <summary>
    /// Unlike the source, the chosen order is saved to settings here.
    /// </summary>
    partial void OnSelectedOrderChanged(KeyValuePair<string, int> value)
    {
        AppSettings.FlashcardOrder = value.Value;
        LoadItemsAsync();
    }

    /// <summary>
    /// A book change reloads only when the selected source is the book.
    /// </summary>
    partial void OnSelectedBookChanged(LearningBook value)
    {
        if (SelectedSource.Value == (int)FlashcardSourceType.MyLearningBook)
        {
            LoadItemsAsync();
        }
    }

    /// <summary>
    /// The first label passes an empty mode, which keeps every type; the others map to Word, Phrase
    /// and Sentence. Any other value leaves the current filter untouched.
    /// </summary>
    partial void OnItemModeChanged(string value)
    {
        switch (value)
        {
            case "全部":
                _currentItemType = default;
                FilterItemsByType(_currentItemType, "");
                break;
            case "單字":
                _currentItemType = LessonItemType.Word;
                FilterItemsByType(_currentItemType, value);
                break;
            case "片語":
                _currentItemType = LessonItemType.Phrase;
                FilterItemsByType(_currentItemType, value);
                break;
            case "句子":
                _currentItemType = LessonItemType.Sentence;
                FilterItemsByType(_currentItemType, value);
                break;
        }
    }

    /// <summary>
    /// Ticks or unticks every row for the prompt; the masks change only when FromSettings runs at
    /// Start.
    /// </summary>
    partial void OnIsPromptAllChanged(bool value)
    {
        foreach (var item in Elements)
        {
            item.IsPrompt = value;
        }
    }

    /// <summary>
    /// Same for the answer side of every row.
    /// </summary>
    partial void OnIsAnswerAllChanged(bool value)
    {
        foreach (var item in Elements)
        {
            item.IsAnswer = value;
        }
    }
}
