/*
 * Runs a flashcard quiz page. InitializeAsync loads a user's learning items for a book, optional
 * masking grades and the SRS round limits, asks the flashcard service to build a queue, and then
 * NextAsync walks that queue one card at a time. Each card renders its front or back HTML into
 * CardHtml with an SRS badge, starts an elapsed-time display and loads interval previews for the
 * grade buttons. GradeAsync submits the review, writes a history row, queues it for upload and
 * advances; past the last card, the study run coordinator picks the next step. Other commands
 * handle free text-to-speech, audio recording, clipboard copy and navigation to the lesson or
 * calendar pages.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Application.Helpers;
using Zalrator.Application.Reading;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Entities;
using Zalrator.Domain.ReadModels;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Views;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.DataTransfer;

namespace RenraVel.ViewModels;

public partial class FlashcardQuizViewModel : ObservableObject
{
    /// <summary>
    /// Lesson of the card on screen. NextAsync reloads it for each card, and GoLessonAsync does
    /// nothing while it is still null.
    /// </summary>
    private LessonWrapper _currentLesson;
    [ObservableProperty] private string _lessonTitle;

    [ObservableProperty] private bool _isNewCard;
    [ObservableProperty] bool showSpeakText;
    [ObservableProperty] int repeatFirst;
    [ObservableProperty] bool loopSentence;
    [ObservableProperty] private KeyValuePair<string, int> selectedSpeed;
    [ObservableProperty] private string speakText = "";
    /// <summary>
    /// Options for the speed picker, read from Constants each time the property is read.
    /// </summary>
    public List<KeyValuePair<string, int>> SpeedList => Constants.SpeedOptions;
    private readonly AudioRecorderCustomService _recorderService;

    //--- AudioRecort
    [ObservableProperty] private bool isRecording;

    /// <summary>
    /// Computed on each read from IsRecording, so it is never stored separately.
    /// </summary>
    public bool IsNotRecording => !IsRecording;
    [ObservableProperty] private bool isPaused;
    [ObservableProperty] private string recordingButtonText = "⏺︎";
    [ObservableProperty] private string stopButtonText = "";
    [ObservableProperty] private string lastFilePath;
    [ObservableProperty] private string score = string.Empty;

    [ObservableProperty] private FsrsGrade _currentGrade;
    [ObservableProperty] private FsrsGrade? _targetGrade;
    [ObservableProperty] private FsrsGrade? _nativeGrade;
    [ObservableProperty] private FsrsGrade? _audioGrade;

    [ObservableProperty] private string _skipText = "Skip";
    [ObservableProperty] private string _againText = "Again";
    [ObservableProperty] private string _hardText = "Hard";
    [ObservableProperty] private string _goodText = "Good";
    [ObservableProperty] private string _easyText = "Easy";

    /// <summary>
    /// Measures how long the current card has been on screen. StartTimer restarts it for every
    /// card, and GradeAsync stops it to read the answer time.
    /// </summary>
    private readonly Stopwatch _sw = new();

    /// <summary>
    /// Position in _queue of the card on screen. It starts at -1 so that the first NextAsync lands
    /// on 0, and it equals _queue.Count once every card has been passed.
    /// </summary>
    private int _index = -1;
    private List<FlashcardModel> _queue = new();

    private readonly IAnalyticsService _analytics;
    private readonly IStudyRunCoordinator _studyRunCoordinator;
    private readonly IStudyNavigator _studyNavigator;

    private readonly ILessonLocalService _lessonService;
    private readonly ILearningItemLocalService _learningItemService;
    private readonly IFlashcardHistoryService _flashcardHistoryService;
    private readonly IFlashcardService _flashcardService;
    private readonly ISrsStateLocalService _srsService;
    private readonly ISrsSettingLocalService _srsSettingService;
    private readonly IWordSegmenter _segmenter;
    private readonly ILexemeGradeApiClient _lexemeGradeApi;
    private readonly TTSService _ttsService;
    /// <summary>
    /// Default target-language voice from the app settings, used when a card has no voice of its
    /// own.
    /// </summary>
    private string _targetVoice;

    [ObservableProperty] private string _progressText = "";
    [ObservableProperty] private string _elapsedText = "00:00";
    [ObservableProperty] private string _cardHtml = "";
    [ObservableProperty] private string _flipButtonText = "Flip";
    /// <summary>
    /// Token for the background loop that refreshes ElapsedText. StartTimer replaces it and
    /// StopTimer cancels it.
    /// </summary>
    private CancellationTokenSource? _timerCts;
    private Task? _timerTask;
    private string _userId;
    /// <summary>
    /// True while the back of the current card is shown. FlipAsync toggles it and ShowFront resets
    /// it.
    /// </summary>
    private bool _isBack = false;
    /// <summary>
    /// Raised by every ShowFront and ShowBack call. ShowFront compares it after each await so that
    /// a slow load for an older display can't overwrite newer content.
    /// </summary>
    private int _showVersion;
    private int _promptMs;
    private int _answerMs;
    public FlashcardQuizViewModel(
        IAnalyticsService analytics,
        IStudyRunCoordinator studyRunCoordinator,
        IStudyNavigator studyNavigator,
        ILessonLocalService lessonService,
        ILearningItemLocalService learningItemService,
        IFlashcardHistoryService flashcardHistoryService,
        IFlashcardService flashcardService,
        ISrsStateLocalService srsService,
        ISrsSettingLocalService srsSettingService,
        IWordSegmenter segmenter,
        ILexemeGradeApiClient lexemeGradeApi,
        TTSService ttsService,
        AudioRecorderCustomService recorderService)
    {
        _analytics = analytics;
        _studyRunCoordinator = studyRunCoordinator;
        _studyNavigator = studyNavigator;
        _lessonService = lessonService;
        _learningItemService = learningItemService;
        _flashcardHistoryService = flashcardHistoryService;
        _flashcardService = flashcardService;
        _userId = UserSession.Instance.UserId;
        _srsService = srsService;
        _srsSettingService = srsSettingService;
        _segmenter = segmenter;
        _lexemeGradeApi = lexemeGradeApi;
        _ttsService = ttsService;
        _recorderService = recorderService;
        _targetVoice = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, AppSettings.LangTarget).Value;
    }

    /// <summary>
    /// Must run before any card command, because the commands index into _queue at _index. Every
    /// learning item's SourceEntity is cast to LessonItem, so any other type there throws during
    /// the Select.
    /// </summary>
    public async Task InitializeAsync(string lbUid, CancellationToken ct = default)
    {
        // The view model outlives a sign-out; the run is the signed-in user's.
        _userId = UserSession.Instance.UserId;
        IsNewCard = false;
        _targetVoice = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, AppSettings.LangTarget).Value;
        // The second tuple element is discarded. Only the per-round review and new-card limits are
        // used.
        var (setting, _) = await _srsSettingService.GetNoTrackAsync(UserSession.Instance.UserId);

        var items = await _learningItemService.GetListByUserBookAsync(lbUid, AppSettings.LangNative, ct);

        // Returns an empty map when masking is off or there are no usable source ids, so
        // BuildQueueAsync always gets a map.
        var maskByGrade = await LoadMaskByGradeAsync(items);

        var all = items
            .Select(li => new FlashcardEntry
            (
                li.LearningItemUid,
                (LessonItemType)li.SourceType,
                ((LessonItem)li.SourceEntity)!.LessonUid,
                ((LessonItem)li.SourceEntity)!.Target,
                ((LessonItem)li.SourceEntity)!.Native,
                ((LessonItem)li.SourceEntity)!.TargetVoice,
                ((LessonItem)li.SourceEntity)!.AudioPath,
                ((LessonItem)li.SourceEntity)!.ImagePath
            ))
            .ToList();

        var maxReviewPerRound = setting.MaxReviewCardsPerRound;
        var maxNewPerRound = setting.MaxNewCardsPerRound;

        // Now is left null, so the flashcard service picks the reference time itself.
        var req = new FlashcardQueueRequest(
            UserId: _userId,
            Entries: all,
            MaxReview: maxReviewPerRound,
            MaxNew: maxNewPerRound,
            Now: null
        );

        var queue = await _flashcardService.BuildQueueAsync(req, maskByGrade);

        _queue = queue.ToList();

        // Resetting to -1 makes the following NextAsync show the first card, so InitializeAsync
        // can be called again to restart the quiz.
        _index = -1;
        await NextAsync();
    }

    /// <summary>
    /// The body does no awaiting, so the command finishes at once after clearing the text.
    /// </summary>
    [RelayCommand]
    public async Task ClearTextAsync()
    {
        SpeakText = "";
    }

    /// <summary>
    /// Reads the free text as chunks separated by '/' and plays each chunk RepeatFirst times, in
    /// order. With "a/b", two repeats and looping off, it plays a, a, b, b and stops. When looping
    /// was on at the start, the sentence replays until the token is cancelled or the LoopSentence
    /// setting is turned off.
    /// </summary>
    [RelayCommand]
    public async Task SpeakAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrEmpty(SpeakText))
        {
            return;
        }

        var provider = AppSettings.TtsProvider;
        // A null provider counts as "google". Only for Google is the voice mapped through
        // MapToWavenet.
        var ttsProvider = provider?.ToLower() ?? "google";
        var tvoice = ttsProvider == "google" ? VoiceHelper.MapToWavenet(_targetVoice) : _targetVoice;

        var targetChunks = SpeakText.Split('/');
        var repeat = AppSettings.RepeatFirst;
        var loop = AppSettings.LoopSentence;

        while (!ct.IsCancellationRequested)
        {
            ct.ThrowIfCancellationRequested();

            for (var i = 0; i < targetChunks.Length; i++)
            {
                for (var ii = 0; ii < repeat; ii++)
                {
                    await _ttsService.PlayTextAsync(null, ttsProvider, targetChunks[i].Trim(), tvoice, false,
                        AppSettings.Speed, pauseMs: AppSettings.PauseMs, ct: ct);

                    // loop holds the setting as it was when playback began. Turning LoopSentence
                    // off while a loop runs ends the repeats of the current chunk at once.
                    if (loop && !AppSettings.LoopSentence)
                    {
                        break;
                    }
                }
            }

            // Leaves the outer loop after one pass when looping was never on, or when it was on
            // and has since been turned off.
            if (!loop || loop && !AppSettings.LoopSentence)
            {
                break;
            }
        }
    }

    [RelayCommand]
    private async Task ToggleSpeakAsync()
    {
        ShowSpeakText = !ShowSpeakText;
    }

    /// <summary>
    /// Plays whatever file the recorder produced last. Any failure shows an alert and is logged
    /// instead of being thrown to the command.
    /// </summary>
    [RelayCommand]
    async Task PlayRecordingAsync()
    {
        try
        {
            await _recorderService.PlayLastOutputAsync();
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlertAsync("Alert", "無法播放錄音檔", "OK");
            LogHelper.Error(ex?.Message ?? "");
        }
    }

    /// <summary>
    /// One button does both start and pause: while not recording it starts, while recording it
    /// pauses. A second press after a pause calls StartRecordingAsync on the service again, not a
    /// separate resume method.
    /// </summary>
    [RelayCommand]
    async Task StartRecordingAsync()
    {
        try
        {
            if (!IsRecording)
            {
                await _recorderService.StartRecordingAsync();
                IsRecording = true;
                IsPaused = false;
                RecordingButtonText = "⏸";
                StopButtonText = "⏹️";
            }
            else
            {
                await _recorderService.PauseRecordingAsync();
                IsRecording = false;
                IsPaused = true;
                RecordingButtonText = "⏺︎ ";
            }
        }
        catch (Exception ex)
        {
            // The exception is discarded. The only feedback is the alert asking the user to check
            // microphone permission.
            _ = ex;

            await Shell.Current.DisplayAlertAsync("Alert", "無法錄音, 請確認系統有麥克風存取權限", "OK");
        }
    }

    /// <summary>
    /// Ends the recording, keeps the file path in LastFilePath and puts both buttons back to their
    /// idle symbols.
    /// </summary>
    [RelayCommand]
    async Task StopRecordingAsync()
    {
        var path = await _recorderService.StopRecordingAsync();
        IsRecording = false;
        IsPaused = false;
        LastFilePath = path;
        RecordingButtonText = "⏺︎";
        StopButtonText = "";
    }

    [RelayCommand]
    private async Task GoLessonAsync()
    {
        if (_currentLesson is null)
        {
            return;
        }

        await GoPage(_currentLesson);
    }

    /// <summary>
    /// Picks the route from the lesson type. Course lessons open the lesson list with their uid in
    /// the query string. Pronunciation, letter, phoneme and phonics lessons always use the
    /// single-pane pronunciation page. Any other type opens the item page, or the tablet host page
    /// when two-pane mode is on and the lesson has a video id.
    /// </summary>
    private async Task GoPage(LessonWrapper lesson)
    {
        if (lesson is null)
        {
            return;
        }

        var TwoPanesMode = AppSettings.TwoPanesMode;
        // Course lessons open their lesson list. Other types open an item page.
        if (lesson.LessonType == LessonType.Course)
        {
            await Shell.Current.GoToAsync($"/{nameof(LessonListPage)}?CourseUid={lesson.LessonUid}");
        }
        else
        {
            var routePage = "";

            switch (lesson.LessonType)
            {
                case LessonType.Pronunciation:
                case LessonType.Letter:
                case LessonType.Phoneme:
                case LessonType.Phonics:
                    routePage = $"/{nameof(LessonItemPronPage)}";
                    // This changes only the local copy, so the saved two-pane setting stays as it
                    // was.
                    TwoPanesMode = false;
                    break;
                default:
                    routePage = $"/{nameof(LessonItemPage)}";
                    break;
            }

            if (TwoPanesMode && !string.IsNullOrEmpty(lesson.VideoId))
            {
                var nav = new Dictionary<string, object>
                {
                    { "CurrentLesson", lesson }
                };
                await Shell.Current.GoToAsync($"{nameof(TabletHostPage)}", true, nav);
            }
            else
            {
                var nav = new Dictionary<string, object>
                {
                    { "CurrentLesson", lesson }
                };
                await Shell.Current.GoToAsync(routePage, true, nav);
            }
        }
    }

    /// <summary>
    /// Passes the current card's entry Id to the calendar page, so _index must point at a card in
    /// the queue.
    /// </summary>
    [RelayCommand]
    private async Task GoCalendardAsync()
    {
        var sourceRootId = _queue[_index].Entry.Id;
        await Shell.Current.GoToAsync($"/{nameof(SrsCalendardPage)}?SourceRootId={sourceRootId}");
    }

    /// <summary>
    /// Moves to the next card and shows it, or closes the quiz when the queue is exhausted.
    /// </summary>
    private async Task NextAsync()
    {
        _index++;

        if (_index >= _queue.Count)
        {
            ProgressText = "Done";
            CardHtml = "<html><body><center><h3>All done 🎉</h3></center></body></html>";
            // Once past the end, the coordinator decides the next study step and the navigator
            // goes there. Only then is analytics tracked.
            var finishStep = await _studyRunCoordinator.MoveNextAsync();
            await _studyNavigator.GoToAsync(finishStep);

            // The lesson_complete event is sent only while the LessonComplete flag is still false,
            // and the flag is then set, so later quizzes don't send it again.
            if (!AppSettings.LessonComplete)
            {
                _analytics.Track("lesson_complete", new Dictionary<string, object>
                {
                    ["mode"] = "flashcard_quiz",
                    ["count"] = _queue.Count
                });
                AppSettings.LessonComplete = true;
            }

            return;
        }

        var card = _queue[_index];

        // A card without a lesson uid is skipped, and the next card is shown instead.
        if (string.IsNullOrEmpty(card.Entry.LessonUid))
        {
            await NextAsync();
            return;
        }

        _isBack = false;
        FlipButtonText = "Flip";
        ProgressText = $"Card {_index + 1} / {_queue.Count}";
        // ShowFront is async void and is not awaited. The timer and grade preview start while the
        // card's SRS data is still loading.
        ShowFront(card);
        StartTimer();
        await LoadGradePreviewAsync(card);

        // The lesson title is looked up in the native language, as the learning items are.
        _currentLesson = await _lessonService.GetByUidAsync(card.Entry.LessonUid, AppSettings.LangNative);
        LessonTitle = _currentLesson.LessonTitle;
        await Task.CompletedTask;
    }

    /// <summary>
    /// Fills TargetGrade, NativeGrade and AudioGrade with the last grade saved for each prompt mask
    /// of this root id, or null when none is saved. The inner ToDictionary throws if the service
    /// returns two rows with the same prompt mask for one root id.
    /// </summary>
    private async Task Set3Grades(string sourceRootId)
    {
        var rootIdss = new List<string> { sourceRootId };

        var promptMaskGradesDto = await _srsService.GetPromptGradesByRootIdsAsync(
            _userId, rootIdss);

        var gradesMap = promptMaskGradesDto
            .GroupBy(x => x.SourceRootId)
            .ToDictionary(
                g => g.Key,
                g => g.ToDictionary(
                    x => x.PromptMask,
                    x => x.LastGrade
                )
            );

        TargetGrade = gradesMap.TryGetValue(sourceRootId, out var targetDict) &&
                      targetDict.TryGetValue(FlashcardElement.Target, out var tg)
            ? tg
            : null;

        NativeGrade = gradesMap.TryGetValue(sourceRootId, out var nativeDict) &&
                      nativeDict.TryGetValue(FlashcardElement.Native, out var ng)
            ? ng
            : null;

        AudioGrade = gradesMap.TryGetValue(sourceRootId, out var audioDict) &&
                     audioDict.TryGetValue(FlashcardElement.Audio, out var ag)
            ? ag
            : null;
    }

    /// <summary>
    /// Puts the preview text returned for each grade onto the grade buttons. A null entry shows as
    /// an empty label, and Skip always gets an empty label.
    /// </summary>
    private async Task LoadGradePreviewAsync(FlashcardModel card)
    {
        var preview = await _srsService.GetGradePreviewAsync(
            _userId,
            "LearningItem",
            card.EntryId,
            DateTime.UtcNow);

        SkipText = "";
        AgainText = preview[FsrsGrade.Again] ?? "";
        HardText = preview[FsrsGrade.Hard] ?? "";
        GoodText = preview[FsrsGrade.Good] ?? "";
        EasyText = preview[FsrsGrade.Easy] ?? "";
    }

    /// <summary>
    /// Builds the masking map for the queue builder from the items' source ids. Blank ids are
    /// dropped and duplicates that differ only in letter case are merged, so "Ab" and "ab" are
    /// requested once.
    /// </summary>
    private async Task<Dictionary<string, int>> LoadMaskByGradeAsync(List<LearningItem> items,
        CancellationToken ct = default)
    {
        var MaskByGradeEnabled = AppSettings.MaskByGradeEnabled;
        if (!MaskByGradeEnabled)
        {
            return [];
        }

        if (items == null || items.Count == 0)
        {
            return [];
        }

        var sourceIds = new List<string>();
        var baseLang = AppSettings.LangNative;

        sourceIds = items.Select(x => x.SourceId).Where(x => !string.IsNullOrWhiteSpace(x)).Distinct(StringComparer.OrdinalIgnoreCase)
            .ToList();

        if (sourceIds.Count == 0)
        {
            return [];
        }

        // The lookup uses the target language and the global color setting, while the items were
        // loaded with the native language.
        var baseLang1 = AppSettings.LangTarget;
        return await _lexemeGradeApi.GetSrsMapByLessonItemsAsync(baseLang1, sourceIds,
            AppSettings.GlobalColor, ct);
    }

    /// <summary>
    /// Restarts the stopwatch and runs a background loop that updates ElapsedText on the main
    /// thread every 250 ms. The text shows total minutes and then seconds, so 75 s shows "01:15"
    /// and 65 minutes shows "65:00".
    /// </summary>
    private void StartTimer()
    {
        // Cancels any loop left from the previous card first, so only one loop writes ElapsedText.
        StopTimer();
        _sw.Reset();
        _sw.Start();

        _timerCts = new CancellationTokenSource();
        var ct = _timerCts.Token;

        _timerTask = Task.Run(async () =>
        {
            try
            {
                // The loop also ends when the stopwatch stops, which GradeAsync does before
                // recording the answer time.
                while (!ct.IsCancellationRequested && _sw.IsRunning)
                {
                    var t = _sw.Elapsed;
                    var text = $"{(int)t.TotalMinutes:00}:{t.Seconds:00}";

                    await MainThread.InvokeOnMainThreadAsync(() =>
                    {
                        // Checked again on the main thread, because the card may have changed
                        // between queuing this update and running it.
                        if (ct.IsCancellationRequested)
                        {
                            return;
                        }

                        ElapsedText = text;
                    });

                    try
                    {
                        await Task.Delay(250, ct);
                    }
                    catch (TaskCanceledException)
                    {
                        return;
                    }
                }
            }
            catch (OperationCanceledException)
            {
                return;
            }
            catch (Exception e)
            {
                return;
            }
        }, ct);
    }

    /// <summary>
    /// Cancels and disposes the timer token and stops the stopwatch. It is public so the page can
    /// stop the clock, and calling it with no timer running does nothing.
    /// </summary>
    public void StopTimer()
    {
        try
        {
            _timerCts?.Cancel();
        }
        catch
        {
        }

        _timerCts?.Dispose();
        _timerCts = null;

        if (_sw.IsRunning)
        {
            _sw.Stop();
        }

        _timerTask = null;
    }

    /// <summary>
    /// Toggles between the two faces of the current card without moving _index. It returns early on
    /// an empty queue.
    /// </summary>
    [RelayCommand]
    private async Task FlipAsync()
    {
        if (_queue.Count == 0)
        {
            return;
        }

        _isBack = !_isBack;
        FlipButtonText = _isBack ? "Show Front" : "Flip";

        // 直接重用當前卡片（_index 不變）
        var card = _queue[_index];

        if (_isBack)
        {
            // ShowBack is not awaited. Its HTML is set at once, and the audio plays while the
            // command returns.
            ShowBack(card);
        }
        else
        {
            ShowFront(card);
        }
    }

    /// <summary>
    /// Speaks the current card's target text at speed 100 with the card's voice, or the default
    /// voice when the card has none.
    /// </summary>
    [RelayCommand]
    private async Task SpeakCurrentAsync()
    {
        var v = _queue[_index];

        var voiceId = GetTargetVoice(v.Entry.TargetVoice);

        var speakText = v.Entry.Target;
        await _ttsService.PlayTextAsync(v.Entry.LessonUid, AppSettings.TtsProvider, speakText, voiceId, false, 100);
    }

    [RelayCommand]
    private async Task CopyAsync()
    {
        // The clipboard task is not awaited, so the command finishes before the copy has happened.
        _ = Clipboard.SetTextAsync(_queue[_index].Entry.Target);
    }

    /// <summary>
    /// Records a grade for the current card and always moves on. After the parse succeeds, a
    /// failure in submitting or recording is logged and NextAsync still runs.
    /// </summary>
    [RelayCommand]
    private async Task GradeAsync(string? param, CancellationToken ct = default)
    {
        try
        {
            // The page's buttons pass the grade's name ("Good"); a number is read as well. Anything
            // else is ignored, and the card stays on screen.
            if (!Enum.TryParse<FsrsGrade>(param, out var fsrsGrade))
            {
                return;
            }
            var grade = (int)fsrsGrade;

            // Any grade other than Again, Hard, Good or Easy, such as a skip value, moves to the
            // next card without recording a review.
            if (!IsValidFsrsGrade(fsrsGrade))
            {
                await NextAsync();
                return;
            }

            _sw.Stop();
            // The answer time is read after the stopwatch is stopped. The history row stores it
            // and the prompt time separately, and their sum as the duration.
            _answerMs = (int)_sw.Elapsed.TotalMilliseconds;

            var card = _queue[_index];
            var sourceId = card.EntryId;
            var sourceRootId = card.Entry.Id;
            // Null for any item that is not a phrase or sentence, so only those carry a lexeme key
            // into the review.
            var lexemeUid = MakeLexemeKey(card.Entry);

            await _flashcardService.SubmitReviewAsync(
                userId: _userId,
                entryId: sourceId,
                grade: (FsrsGrade)grade,
                lexemeUid);

            var createDto = new FlashcardHistoryCreateDto
            {
                UserId = _userId,
                SourceTable = "LearningItem",
                SourceRootId = sourceRootId,
                SourceId = sourceId,
                SessionType = "FlashcardQuiz",
                Grade = (FsrsGrade)grade,
                Score = 0,

                PromptMask = card.Prompt,
                AnswerMask = card.Answer,

                DurationMs = _promptMs + _answerMs,
                PromptMs = _promptMs,
                AnswerMs = _answerMs,

                StateBeforeJson = "",
                StateAfterJson = ""
            };

            var id = await _flashcardHistoryService.RecordAsync(createDto, ct);
            // The upload key joins the literal "LearningItem" and the entry id, for example
            // "LearningItem:42".
            await _srsService.EnqueueUploadAsync(id, $"LearningItem:{sourceId}", ct);
        }
        catch (Exception ex)
        {
            LogHelper.Error($"FlashcardQuiz-GradeAsync:{ex.Message}");
        }

        await NextAsync();
    }

    /// <summary>
    /// Only these four are real review grades. Every other value is treated as a skip by
    /// GradeAsync.
    /// </summary>
    private static bool IsValidFsrsGrade(FsrsGrade g)
    {
        return g is FsrsGrade.Again or FsrsGrade.Hard or FsrsGrade.Good or FsrsGrade.Easy;
    }

    /// <summary>
    /// Wraps one card face in a full HTML page with dark styles. The root element of the face must
    /// have exactly class="fc-front" or class="fc-back" in double quotes for the card styles to
    /// apply. The optional overlay, such as the SRS badge, is placed before the face and is
    /// positioned absolutely.
    /// </summary>
    static string BuildCardHtml(string innerSideHtml, bool isFront, string? overlayHtml = null)
    {
        var css = @"<meta name=""viewport"" content=""width=device-width, initial-scale=1.0"">
<style>
  html,body{margin:0;padding:0;background:#111;color:#eee;font-family:-apple-system,BlinkMacSystemFont,Segoe UI,Roboto,system-ui;}
  .stage{min-height:100vh;display:flex;align-items:center;justify-content:center;padding:24px;}
  /* 全域字體放大，強制覆寫子元素 */
  .stage, .stage * { font-size: 28px ; line-height: 1.6; }
  /* 卡片外觀 */
  .card{width:100%;max-width:860px;border-radius:20px;box-shadow:0 10px 30px rgba(0,0,0,.35);padding:32px; text-align:center;}
  /* 正反面配色 */
  .fc-front.card{ background:linear-gradient(180deg,#0d2347,#0a1a33); color:#fff; }
  .fc-back.card { background:linear-gradient(180deg,#2b113a,#1a0b28); color:#fff; }
  /* 目標/翻譯字再放大一階 */
  .target{ font-size: 48px !important; font-weight:700; margin: 6px 0 2px; }
  .native{ font-size: 36px !important; margin: 8px 0; opacity:.95;}
  audio{ width:100%; max-width:560px; margin-top:16px; }
  img{ max-width: 60%; height:auto; border-radius: 12px; margin-top:16px; }
/* 右上角徽章 */
    .fc-badge{
  position:absolute;
  top:16px;
  right:16px;
  z-index:10;

  background:rgba(0,0,0,.55);
  border:1px solid rgba(255,255,255,.2);
  border-radius:12px;
  padding:8px 12px;

  font-size:14px !important;
  line-height:1.35 !important;
  text-align:left;
  white-space:nowrap;
  min-width:120px;
}

.fc-badge-row{
  font-size:14px !important;
  line-height:1.35 !important;
  margin:2px 0;
  }

.red{
  color: red;
  font-size:14px !important;
  display:inline;
 }

</style>";

        var wrappedSide = innerSideHtml
            .Replace("class=\"fc-front\"", "class=\"fc-front card\"")
            .Replace("class=\"fc-back\"", "class=\"fc-back card\"");
        var overlay = string.IsNullOrEmpty(overlayHtml) ? "" : overlayHtml;

        return $"<html><head>{css}</head><body><div class=\"stage\">{overlay}{wrappedSide}</div></body></html>";
    }

    /// <summary>
    /// Renders the front and plays the target audio when the prompt contains audio. Being async
    /// void, its errors are caught and logged here. It returns without touching the screen if
    /// another ShowFront or ShowBack ran during either await.
    /// </summary>
    private async void ShowFront(FlashcardModel card)
    {
        var version = ++_showVersion;
        try
        {
            _isBack = false;
            FlipButtonText = "Flip";
            var now = DateTime.UtcNow;
            var srs = await _srsService.GetAsync(_userId, "LearningItem", card.EntryId);
            if (version != _showVersion)
            {
                return;
            }

            var sourceId = card.Entry.Id;
            await Set3Grades(sourceId);
            if (version != _showVersion)
            {
                return;
            }

            var srsBadge = BuildSrsBadgeHtml(srs, now);

            // A card with no saved SRS state gets the enum's zero value as its current grade.
            CurrentGrade = srs?.LastGrade ?? 0;
            CardHtml = BuildCardHtml(card.FrontHtml, isFront: true, srsBadge);

            var voiceId = GetTargetVoice(card.Entry.TargetVoice);

            if ((card.Prompt.HasFlag(FlashcardElement.Audio)))
            {
                await _ttsService.PlayTextAsync(card.Entry.LessonUid, AppSettings.TtsProvider, card.Entry.Target, voiceId,
                    false,
                    100);
            }
        }
        catch (Exception ex)
        {
            LogHelper.Error($"FlashcardQuiz-ShowFront:{ex.Message}");
        }
    }

    /// <summary>
    /// Resolves the voice for one card: the default voice when the card has none, the Wavenet
    /// mapping for Google or a null provider, and otherwise the card's own voice unchanged.
    /// </summary>
    private string GetTargetVoice(string itemTargtVoice)
    {
        var provider = AppSettings.TtsProvider;
        var ttsProvider = provider?.ToLower() ?? "google";
        if (string.IsNullOrEmpty(itemTargtVoice))
        {
            return _targetVoice;
        }

        if (ttsProvider == "google")
        {
            return VoiceHelper.MapToWavenet(itemTargtVoice);
        }

        return itemTargtVoice;
    }

    /// <summary>
    /// Raises _showVersion before anything else, so a front render still loading drops its result
    /// instead of covering the back. Showing the back always plays the target text.
    /// </summary>
    private async Task ShowBack(FlashcardModel card)
    {
        _showVersion++;
        _isBack = true;
        FlipButtonText = "Back";
        CardHtml = BuildCardHtml(card.BackHtml, isFront: false);

        var voiceId = GetTargetVoice(card.Entry.TargetVoice);
        await _ttsService.PlayTextAsync(card.Entry.LessonUid, AppSettings.TtsProvider, card.Entry.Target, voiceId, false,
            100);
    }

    /// <summary>
    /// Returns a key only for phrase and sentence items, built from the raw target text and the
    /// target language. Every other item type gets null.
    /// </summary>
    private string MakeLexemeKey(FlashcardEntry card)
    {
        if (card.ItemType != LessonItemType.Phrase && card.ItemType != LessonItemType.Sentence)
        {
            return null;
        }

        var answerNorm = card.Target;
        return LexemeHelper.MakeLexemeKey(AppSettings.LangTarget, answerNorm);
    }

    /// <summary>
    /// Builds the corner badge from the three grades Set3Grades loaded, so it must run after that
    /// call. The letter equal to the state's PromptMask is shown in red. The test is plain
    /// equality, so a mask that combines several elements marks none.
    /// </summary>
    private string BuildSrsBadgeHtml(SrsState? srs, DateTime now)
    {
        var promptGrade = GetGradeIcon(TargetGrade);
        var answerGrade = GetGradeIcon(NativeGrade);
        var audioGrade = GetGradeIcon(AudioGrade);
        var promptStr = (srs?.PromptMask == FlashcardElement.Target) ? "<div class='red'>T</div> " : "T";
        var answerStr = (srs?.PromptMask == FlashcardElement.Native) ? "<div class='red'>N</div> " : "N";
        var audioStr = (srs?.PromptMask == FlashcardElement.Audio) ? "<div class='red'>A</div> " : "A";

        var tag = $"{promptStr}:{promptGrade},{answerStr}:{answerGrade},{audioStr}:{audioGrade}";
        // No saved state means a new card. Setting IsNewCard here is how the page learns which
        // cards are new.
        if (srs == null)
        {
            IsNewCard = true;
            return $@"<div class=""fc-badge"">
    <div class=""fc-badge-row"">New</div>
    <div class=""fc-badge-row"">{tag}</div>
</div>";
        }

        IsNewCard = false;

        var lastGrade = GetGradeIcon(srs.LastGrade);
        // An existing state is expected to have LastReviewedAt set, because .Value throws when it
        // is null.
        var lastText = FormatInterval(now - srs.LastReviewedAt.Value);
        return $@"<div class=""fc-badge"">
    <div class=""fc-badge-row"">Review({WebUtility.HtmlEncode(lastGrade)})</div>
    <div class=""fc-badge-row"">Last: <div class='red'>{WebUtility.HtmlEncode(lastText)}</div> ago</div>
    <div class=""fc-badge-row"">{tag}</div>


</div>";
    }

    /// <summary>
    /// Rounds up to the next whole unit. For example, 90 s gives "2m", 25 h gives "2d" since it
    /// passes 24 hours, and 45 days gives "2mo". Zero or negative spans give "now".
    /// </summary>
    private static string FormatInterval(TimeSpan span)
    {
        if (span <= TimeSpan.Zero)
        {
            return "now";
        }

        if (span.TotalMinutes < 60)
        {
            return $"{Math.Ceiling(span.TotalMinutes)}m";
        }

        if (span.TotalHours < 24)
        {
            return $"{Math.Ceiling(span.TotalHours)}h";
        }

        if (span.TotalDays < 30)
        {
            return $"{Math.Ceiling(span.TotalDays)}d";
        }

        return $"{Math.Ceiling(span.TotalDays / 30)}mo";
    }

    /// <summary>
    /// Maps grade values 1 to 4 onto the four icons in order, and shows a dash for null. The code
    /// expects only values in that range, since any other value gives an index outside the array.
    /// </summary>
    private string GetGradeIcon(FsrsGrade? grade)
    {
        if (grade is null)
        {
            return "—";
        }

        var emojiArray = new[] { "😰", "😔", "😊", "🥰" };
        int index = (int?)grade - 1 ?? -1;
        return emojiArray[index] ?? "—";
    }
}
