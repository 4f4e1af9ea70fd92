/*
 * Imports lesson text, checks that it is in the learner's target language and turns it into
 * line-aligned target, native and native-chunk texts, split locally or by AI chunking. It then
 * saves them as a lesson with sentence items and translations, optionally inside a course. It can
 * also extract words and phrases by AI and link them to the word bank and phrase store. State
 * passes between commands in shared fields: `_lessonUid`, `_lessonSentences`, `_isDialog` and the
 * language codes. `TranslateAsync` is meant to run before `SaveAsync`, which rejects texts whose
 * line counts differ, and `SetLessonUid` loads an existing lesson into the same fields for
 * vocabulary work.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;

using Zalrator.Application.Helpers;
using Zalrator.Application.Models;
using Zalrator.Data.Extensions;
using Zalrator.Data.Helpers;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Domain.Options;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.LocalServices;
using RenraVel.Services.Remote;
using RenraVel.Services.Sync;
using RenraVel.Services.Translators;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Core;
using Microsoft.Extensions.Logging;

using Polly;
using static Microsoft.Maui.ApplicationModel.Permissions;
using static System.Net.WebRequestMethods;

namespace RenraVel.ViewModels;

public partial class ImportLessonViewModel : ObservableObject
{
    readonly ILogger<ImportLessonViewModel> _log;

    /// <summary>
    /// Read from `UserSession` when the view model is built. These are stamped as owner and creator
    /// on the lessons, sentence items, courses and word forms built here, and checked again when a
    /// word is deleted.
    /// </summary>
    string _userId;
    string _ownerId;

    private readonly ITranslatorExtrasClient _extraTranslator;
    private readonly ITranslatorProvider _translator;
    private readonly ITranslatorProviderFactory _factory;
    private readonly IMasterDataRepository _masterDataRepo;
    private readonly ITranslationService _translationService;
    private readonly IUserLessonLinkLocalService _userLessonLinkService;
    private readonly ILessonLocalService _lessonService;
    private readonly ILessonItemLocalService _itemService;
    private readonly IWordService _wordService;
    private readonly IWordFormService _wordFormService;
    private readonly IWordPhraseService _phraseService;
    private readonly IWordSentenceService _sentenceService;
    private readonly IGrammarService _grammarService;
    private readonly IQuizService _quizService;
    private readonly IQuizQuestionService _generatorService;
    private readonly IAILanguageLevelResponsesService _aiLanguageLevelService;
    private readonly IAIChunkingService _aiChunkingService;
    private readonly IAIWordResponsesService _aiWordResponsesService;
    private readonly IAIPhraseResponsesService _aiPhraseResponsesService;
    private readonly IAIGrammarResponsesService _aiGrammarResponsesService;
    private readonly TTSService _ttsService;

    /// <summary>
    /// Falls back to `Article` when no option is selected, and passes `Article` to `ParseValue` as
    /// the fallback for a value it cannot parse.
    /// </summary>
    public LessonType SelectedLessonType =>
        selectedLessonTypeOption == null
        ? LessonType.Article
        : EnumOptions.ParseValue(selectedLessonTypeOption.Value, LessonType.Article);

    [ObservableProperty]
    private bool chunkByAI;

    public LocalizedOption SelectedCategory { get; set; }
    public ObservableCollection<LocalizedOption> Roles { get; set; }
    public LocalizedOption SelectedRole { get; set; }
    public ObservableCollection<VocabWrapper> WordItems { get; } = new();
    public ObservableCollection<VocabWrapper> PhraseItems { get; } = new();
    private string _targetVoice;

    [ObservableProperty]
    private int? contextLength;

    [ObservableProperty]
    private bool isVocab;

    [ObservableProperty]
    private bool showNative;

    [ObservableProperty]
    private Lesson editingLesson;

    /// <summary>
    /// Sentence, word and phrase items of the lesson in progress. They are filled by AI chunking,
    /// `SaveAsync`, `SetLessonUid` or the extraction command, and read by the other commands.
    /// `_lessonWords` also collects the words already linked to the bank, so later extractions can
    /// pass their text as existing entries.
    /// </summary>
    List<LessonItem> _lessonSentences;
    List<LessonItem> _lessonWords;
    List<LessonItem> _lessonPhrases;

    [ObservableProperty]
    private SettingOption selectedLessonTypeOption;

    [ObservableProperty]
    private List<SettingOption> lessonTypeOptions =
        EnumOptions.ToSettingOptions<LessonType>(t => t.ToDisplayName(AppSettings.AppLanguage));

    [ObservableProperty]
    private string pageTitle = "課程匯入";

    [ObservableProperty]
    private string lessonTitle;

    [ObservableProperty]
    private string nativeTitle;

    /// <summary>
    /// Set only by `SetContext`, and copied into the saved lesson as an empty string when null.
    /// </summary>
    string Duration;

    [ObservableProperty]
    private string level;

    [ObservableProperty]
    private string memo;

    [ObservableProperty]
    private string sourceUrl;

    private readonly LanguageService _langService;

    /// <summary>
    /// `_isDialog` is set in `TranslateAsync` from the user's answer. `SaveAsync` and extraction
    /// then use it to choose `Dialogue` or `Article` and to split "Speaker: text" lines. It stays
    /// false if no translation has run.
    /// </summary>
    private bool _isBusy;
    private bool _isDialog;

    string _translatorSelectedOption;
    string _aIModelSelectedOption;

    [ObservableProperty]
    private bool isCheckedCourse;

    private Lesson _selectedCourse;
    private string _newCourseTitle;

    public ObservableCollection<LanguageItem> Languages { get; } = new();

    public ObservableCollection<LocalizedOption> Categories { get; set; } = new();

    /// <summary>
    /// Voice pools for the target and native languages, captured at construction. They feed the
    /// per-speaker voice choices built for dialogues.
    /// </summary>
    private List<SettingOption> _targetVoices;
    private List<SettingOption> _nativeVoices;

    /// <summary>
    /// `ParseSelection` reads the provider from the start of each entry and the model from the text
    /// after its first hyphen, so new entries must keep that shape.
    /// </summary>
    public ObservableCollection<string> TranslatorOptions { get; } = new ObservableCollection<string>
{
        "Azure Translator",
        "OpenAI - gpt-5-nano",
        "OpenAI - gpt-4o-mini"
    };

    public ObservableCollection<string> AIModelOptions { get; } = new ObservableCollection<string>
{
        "gpt-5-nano",
        "gpt-4o-mini"
    };

    public ObservableCollection<SpeakerVoiceOption> Speakers { get; } = new ObservableCollection<SpeakerVoiceOption>();
    public ObservableCollection<Lesson> Courses { get; } = new ObservableCollection<Lesson>();
    public bool IsBusy
    {
        get => _isBusy;
        set => SetProperty(ref _isBusy, value);
    }

    public string TranslatorSelectedOption
    {
        get => _translatorSelectedOption;
        set
        {
            SetProperty(ref _translatorSelectedOption, value);
            ParseSelection(value);
        }
    }

    /// <summary>
    /// Stores the whole option and derives the provider and model from it. Example: for "OpenAI -
    /// gpt-4o-mini", `IndexOf('-')` finds index 7, `Substring(8)` gives " gpt-4o-mini", and `Trim`
    /// gives "gpt-4o-mini". Azure entries clear the model. A value matching neither prefix updates
    /// only `TranslatorOption` and leaves the provider and model as they were.
    /// </summary>
    void ParseSelection(string value)
    {
        if (value == null) return;

        AppSettings.TranslatorOption = value;

        if (value.StartsWith("Azure"))
        {
            AppSettings.TranslatorProvider = "Azure";
            AppSettings.TranslatorAIModel = string.Empty;
        }
        else if (value.StartsWith("OpenAI"))
        {
            AppSettings.TranslatorProvider = "OpenAI";
            AppSettings.TranslatorAIModel =
                value.Substring(value.IndexOf('-') + 1).Trim();
        }
    }

    /// <summary>
    /// Each set writes through to `AppSettings.AIModel`. The getter's value is passed as the model
    /// to the level, chunking, word and phrase AI calls.
    /// </summary>
    public string AIModelSelectedOption
    {
        get => _aIModelSelectedOption;
        set
        {
            SetProperty(ref _aIModelSelectedOption, value);
            AppSettings.AIModel = value;
        }
    }

    /// <summary>
    /// Changing the course while a lesson is loaded for editing moves that lesson to the new course
    /// and saves it. Selecting null takes the lesson out of its course. The `ReferenceEquals` guard
    /// skips re-selection of the same instance, and the `CourseUid` comparison skips the save when
    /// the lesson already belongs to that course.
    /// </summary>
    public Lesson SelectedCourse
    {
        get => _selectedCourse;
        set
        {
            if (ReferenceEquals(_selectedCourse, value)) return;

            _selectedCourse = value;
            OnPropertyChanged(nameof(SelectedCourse));

            if (EditingLesson != null && EditingLesson.CourseUid != _selectedCourse?.LessonUid)
            {
                EditingLesson.CourseUid = _selectedCourse?.LessonUid;
                EditingLesson.Course = _selectedCourse;
                // Saves the lesson record alone: the item, translation and last lists are passed
                // as null.
                _ = _lessonService.AddLessonSentencesAsync(EditingLesson, null, null, null, default(CancellationToken));
                OnPropertyChanged(nameof(EditingLesson));
            }
        }
    }

    /// <summary>
    /// Each change re-evaluates `AddCourseCommand`, so the add button is enabled only while the
    /// trimmed title is non-blank.
    /// </summary>
    public string NewCourseTitle
    {
        get => _newCourseTitle;
        set
        {
            if (_newCourseTitle == value) return;

            _newCourseTitle = value;
            OnPropertyChanged(nameof(NewCourseTitle));
            ((Command)AddCourseCommand).ChangeCanExecute();
        }
    }

    public ICommand LoadCoursesCommand { get; }
    public ICommand AddCourseCommand { get; }

    /// <summary>
    /// Field initializers such as `_langTarget` and `_langNative` run before this body, so the
    /// voice lookups below already see the current languages. The constructor also loads the course
    /// list and sets the initial mode: translating on, vocabulary off, native text shown.
    /// </summary>
    public ImportLessonViewModel(ILogger<ImportLessonViewModel> log,
        LanguageService langService,
        IMasterDataRepository masterDataRepository,
        IUserLessonLinkLocalService userLessonLinkService,
        ITranslatorProviderFactory factory,
        ITranslatorExtrasClient extraTranslator,
        IAILanguageLevelResponsesService aiLanguageLevelService,
        IAIChunkingService aiChunkingService,
        IAIWordResponsesService aiWordResponsesService,
        IAIPhraseResponsesService aiPhraseResponsesService,
        IAIGrammarResponsesService aiGrammarResponsesService,
        ITranslationService translationService,
        ILessonLocalService lessonService,
        ILessonItemLocalService itemService,
        IWordService wordService, IWordFormService wordFormService, IWordPhraseService phraseService,
        IWordSentenceService sentenceService,
        TTSService ttsService, IGrammarService grammarService, IQuizQuestionService generatorService)
    {
        _log = log;

        _targetVoice = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, _langTarget).Value;
        _targetVoices = VoiceHelper.GetVoicesByLanguage(_langTarget);
        _nativeVoices = VoiceHelper.GetVoicesByLanguage(_langNative);

        _factory = factory;
        // The channel is written before `_factory.Create` reads it, so the translator is created
        // for "Cloud".
        AppSettings.TranslatorChannel = "Cloud";

        _translator = _factory.Create(null, null, AppSettings.TranslatorChannel);
        _extraTranslator = extraTranslator;

        _langService = langService;
        _masterDataRepo = masterDataRepository;
        _userLessonLinkService = userLessonLinkService;
        _ttsService = ttsService;
        _grammarService = grammarService;
        _generatorService = generatorService;

        _aiLanguageLevelService = aiLanguageLevelService;
        _aiChunkingService = aiChunkingService;
        _aiWordResponsesService = aiWordResponsesService;
        _aiPhraseResponsesService = aiPhraseResponsesService;
        _aiGrammarResponsesService = aiGrammarResponsesService;
        _translationService = translationService;
        _lessonService = lessonService;
        _itemService = itemService;
        _wordService = wordService;
        _wordFormService = wordFormService;
        _phraseService = phraseService;
        _sentenceService = sentenceService;
        _lessonUid = Guid.NewGuid().ToString();
        ChunkByAI = AppSettings.ChunkByAI;
        InitializePickers();

        if (_lessonWords == null)
        {
            _lessonWords = new List<LessonItem>();
        }

        // Assigning through the property setter re-runs `ParseSelection`, so the provider and
        // model settings are recomputed from the saved option.
        TranslatorSelectedOption = AppSettings.TranslatorOption;
        AIModelSelectedOption = AppSettings.AIModel;

        _userId = UserSession.Instance.UserId;
        _ownerId = UserSession.Instance.OwnerId;

        LoadCoursesCommand = new Command(async () => await LoadCoursesAsync());
        // The second delegate is the can-execute check; `NewCourseTitle`'s setter triggers its
        // re-evaluation.
        AddCourseCommand = new Command(async () => await AddCourseAsync(), () => CanAddCourse());
        IsCheckedCourse = true;
        LoadCoursesAsync();
        IsTranslating = true;
        IsVocab = false;
        ShowNative = true;
    }

    /// <summary>
    /// Returns without touching `Courses` when no user is signed in. Otherwise it replaces the list
    /// with the user's courses for the current language pair, sorted by title, and then re-derives
    /// the selection.
    /// </summary>
    private async Task LoadCoursesAsync(CancellationToken ct = default)
    {
        var userId = UserSession.Instance.UserId;
        if (string.IsNullOrWhiteSpace(userId)) return;

        var result = await _lessonService.GetMyCourseListAsync(userId, AppSettings.LangTarget, AppSettings.LangNative, ct);

        Courses.Clear();
        foreach (var i in result.OrderBy(x => x.LessonTitle))
        {
            Courses.Add(i);
        }

        SyncSelectedCourseFromLesson();
    }

    /// <summary>
    /// With no lesson being edited, the first course is preselected, or null for an empty list.
    /// Otherwise the selection follows the lesson's `CourseUid`.
    /// </summary>
    private void SyncSelectedCourseFromLesson()
    {
        if (EditingLesson == null)
        {
            SelectedCourse = Courses.FirstOrDefault();
            return;
        }

        var courseUid = EditingLesson.CourseUid;

        // A lesson outside any course selects none, so the setter does not move it into one.
        if (string.IsNullOrWhiteSpace(courseUid))
        {
            SelectedCourse = null;
            return;
        }

        // When the course is found, its uid already equals the lesson's `CourseUid`, so the setter
        // does not save.
        SelectedCourse = Courses.FirstOrDefault(x => x.LessonUid == courseUid);
    }

    /// <summary>
    /// Creates a course as a `Lesson` of type `Course` with no parent `CourseUid`, stores it, saves
    /// a translation of its title and selects it. Blank titles and a missing user do nothing. The
    /// duplicate check trims both sides and ignores case, so " Grammar " matches an existing
    /// "grammar".
    /// </summary>
    private async Task AddCourseAsync(CancellationToken ct = default)
    {
        var title = (NewCourseTitle ?? "").Trim();
        if (string.IsNullOrWhiteSpace(title)) return;

        var userId = UserSession.Instance.UserId;
        if (string.IsNullOrWhiteSpace(userId)) return;

        // 避免重複
        var exists = Courses.FirstOrDefault(x =>
            string.Equals((x.LessonTitle ?? "").Trim(), title, StringComparison.OrdinalIgnoreCase));

        // A duplicate selects the existing course instead of creating one and clears the input,
        // then shows an alert.
        if (exists != null)
        {
            SelectedCourse = exists;
            NewCourseTitle = "";
            await Shell.Current.DisplayAlert("Alert", "已有相同Course標題", "OK");
            return;
        }

        // The video id is taken from the current lesson's `SourceUrl`, so a course created while a
        // video URL is entered carries that id.
        var videoId = YTUrlHelper.GetVideoId(SourceUrl);

        var course = new Lesson
        {
            LessonUid = Guid.NewGuid().ToString(),
            LangTarget = AppSettings.LangTarget,
            LessonType = LessonType.Course,
            LessonTitle = title,
            VideoId = videoId,
            OwnerId = _ownerId,
            CreatedBy = userId,
            UpdatedBy = userId,
            CourseUid = null
        };

        await _lessonService.AddAsync(course, ct);

        // 新增課程標題
        var translations = new List<Translation>();
        // Translated with the same language-pair argument order used for lesson titles in
        // `TranslateAsync`. The result is stored under the `Lesson` entity, the `LessonTitle`
        // field and the course uid.
        var translated = await _translator.TranslateAsync(
              course.LessonUid, NewCourseTitle,
              _langNative, _langTarget,
              ct: default(CancellationToken));

        translations.Add(_translationService.CreateTranslation(
            _langTarget, _langNative,
            course.LessonUid, nameof(Lesson), nameof(LessonTitle),
            course.LessonUid, translated, "",
            AppSettings.TranslatorProvider,
            AppSettings.TranslatorAIModel,
            UserSession.Instance.UserId));
        // Persists only the title translation; the item lists are null.
        await _lessonService.AddLessonSentencesAsync(course, null, translations, null, ct);

        Courses.Add(course);
        // Selecting the new course runs the `SelectedCourse` setter, which also moves a lesson
        // being edited into it.
        SelectedCourse = course;
        NewCourseTitle = "";
    }

    /// <summary>
    /// Trimming before the check is redundant with `IsNullOrWhiteSpace` but gives the same result:
    /// null, "" and "   " all disable the command.
    /// </summary>
    bool CanAddCourse() => !string.IsNullOrWhiteSpace((NewCourseTitle ?? "").Trim());

    /// <summary>
    /// Initialized from `AppSettings` when the object is created. `TranslateAsync` refreshes
    /// `_langTarget` before detecting the language; `_langNative` keeps its initial value.
    /// </summary>
    string _langTarget = AppSettings.LangTarget;
    string _langNative = AppSettings.LangNative;

    /// <summary>
    /// Replaces `Languages` with the target languages returned for the given language.
    /// </summary>
    private async Task LoadLanguagesAsync(string language)
    {
        Languages.Clear();

        foreach (var i in await _langService.GetTargetLanguagesAsync(language))
        {
            Languages.Add(i);
        }
    }


    [ObservableProperty]
    private string context = "";

    [ObservableProperty]
    private string native = "";

    [ObservableProperty]
    private string nativeChunks = "";

    /// <summary>
    /// Counts requested from the AI extraction; a value of 0 makes `ExtractWords` or
    /// `ExtractPhrases` return an empty list without calling the service.
    /// </summary>
    [ObservableProperty]
    private int wordCount = 10;

    [ObservableProperty]
    private int phraseCount = 10;

    [ObservableProperty]
    private bool isTranslating = true;

    [ObservableProperty]
    private bool notShowNative = true;

    /// <summary>
    /// Uid of the lesson being built. It keys the AI calls, the translations and the saved items,
    /// and `SetContext` or `SetLessonUid` replace it with an existing uid.
    /// </summary>
    private string _lessonUid = Guid.NewGuid().ToString();

    /// <summary>
    /// Fails with an alert when the title is null or empty or `Context` is null. An empty `Context`
    /// passes this check.
    /// </summary>
    private async Task<bool> ValidateContent()
    {
        if (string.IsNullOrEmpty(LessonTitle) || Context is null)
        {
            await Shell.Current.DisplayAlert("錯誤", "母語、標題、內容不可空白", "OK");
            return false;
        }
        return true;
    }

    /// <summary>
    /// Runs only the title and content validation and discards its result.
    /// </summary>
    [RelayCommand]
    private async Task ChunkingAsync()
    {
        await ValidateContent();
    }

    [RelayCommand]
    private async Task TranslateAsync(CancellationToken ct = default)
    {
        if (!await ValidateContent()) return;

        _langTarget = AppSettings.LangTarget;
        // Only the first 500 characters go to language detection and level rating. For example, a
        // 1,200-character text is sampled as characters 0 to 499.
        var sample = Context.Length > 500 ? Context.Substring(0, 500) : Context;
        var detectedLang = await _extraTranslator.DetectAsync(sample);

        // An empty detection result and a language other than the current target both stop the
        // command before any translation work.
        if (detectedLang == "")
        {
            await Shell.Current.DisplayAlert("Alert", "無法判別語言, 請重新輸入", "OK");
            return;
        }
        else if (detectedLang != _langTarget)
        {
            await Shell.Current.DisplayAlert("Alert", "您輸入的內容不是目前的學習語言, 請先更換學習語言", "OK");
            return;
        }

        try
        {
            var model = AIModelSelectedOption;

            // The level is rated from the 500-character sample and shown before the busy flag is
            // raised.
            string level = await _aiLanguageLevelService.GetLanguageLevelAsync(_lessonUid, sample, _langTarget, model);
            Level = level;

            IsBusy = true;
            _isDialog = false;
            // `IsDialog` only decides whether to ask; the user's answer sets `_isDialog`.
            if (Context.IsDialog())
            {
                _isDialog = await Shell.Current.DisplayAlertAsync("Confirmation", "是否為對話?", "Yes", "No");
            }

            string[] targets, natives, nativeChunks;
            // Without AI chunking, the helpers split and translate the raw text. Their three
            // arrays are joined back into the three editable texts, one line per sentence, which
            // is the alignment that `SaveAsync` later checks.
            if (!ChunkByAI)
            {
                if (_isDialog)
                {
                    (targets, natives, nativeChunks) =
                    await LessonImportHelper.PrepareDialogAsync(
                        _lessonUid, Context, _translator, _langNative, _langTarget, default);
                }
                else
                {
                    (targets, natives, nativeChunks) =
                    await LessonImportHelper.PrepareArticleAsync(
                        _lessonUid, Context, _translator, _langNative, _langTarget, default);

                }
                Context = targets.JoinLinesAsContext();
                Native = natives.JoinLinesAsContext();
                NativeChunks = nativeChunks.JoinLinesAsContext();
                OnPropertyChanged(Native);
            }
            else
            {
                var lessonType = _isDialog ? LessonType.Dialogue : LessonType.Article;

                // The AI chunking service splits the text into sentence items, in parts of at most
                // 3,000 characters with up to 8 requests in flight. `Speakers` is passed to it as
                // well, and the resulting list becomes `_lessonSentences`.
                _lessonSentences = await _aiChunkingService.AnalyzeAndCreateLessonItemsV2Async(
                        _lessonUid, _langTarget,
                        _langNative,
                        Context,
                        lessonType, model: model,
                        Speakers: Speakers,
                        maxCharsPerPart: 3000,
                        maxConcurrency: 8,
                        ct: ct
                    );

                // The arrays returned here are not used below; the three texts are rebuilt from
                // the items' own fields.
                if (_isDialog)
                {
                    (targets, natives, nativeChunks) =
                       await LessonImportHelper.PrepareDialogFromItemsAsync(
                        _lessonUid, _lessonSentences, s => s.TargetChunks, s => s.Speaker,
                        _translator, _langNative, _langTarget, ct);

                }
                else
                {
                    (targets, natives, nativeChunks) =
                    await LessonImportHelper.PrepareArticleFromItemsAsync(
                        _lessonUid, _lessonSentences, s => s.TargetChunks,
                        _translator, _langNative, _langTarget, ct);
                }
                // Each item becomes one line, prefixed "Speaker: " when it has a speaker. This
                // keeps the three texts aligned line by line and lets `CreateLessonItems` split
                // the speaker off again on save.
                Context = string.Join("\n", _lessonSentences.Select(s =>
    string.IsNullOrEmpty(s.Speaker)
        ? s.TargetChunks
        : $"{s.Speaker}: {s.TargetChunks}"
));
                Native = string.Join("\n", _lessonSentences.Select(s =>
                    string.IsNullOrEmpty(s.Speaker)
                        ? s.Native
                        : $"{s.Speaker}: {s.Native}"
                ));
                NativeChunks = string.Join("\n", _lessonSentences.Select(s =>
                    string.IsNullOrEmpty(s.Speaker)
                        ? s.NativeChunks
                        : $"{s.Speaker}: {s.NativeChunks}"
                ));
            }

            // 沒有台詞時候也可以用來標註Chunks
            if (_isDialog)
                BuildSpeakerVoiceOptions(context, _targetVoices, _nativeVoices);

            // The title is translated after the body, so an exception in the body leaves
            // `NativeTitle` unchanged. The catch shows the message and the finally clears the busy
            // flag.
            NativeTitle = await _translator.TranslateAsync(
                  _lessonUid, LessonTitle,
                  _langNative, _langTarget,
                  ct: default(CancellationToken));

            // `ContextLength` reflects the rebuilt text, including any added speaker prefixes.
            ContextLength = Context.Length;
            IsBusy = false;
            await Shell.Current.DisplayAlert("資訊", "翻譯完成!", "OK");
        }
        catch (Exception ex)
        {
            await Shell.Current.DisplayAlert("Error", $"無法翻譯:{ex.Message}", "OK");
        }
        finally
        {
            IsBusy = false;
        }
    }

    [RelayCommand]
    private async Task SaveAsync(CancellationToken ct = default)
    {
        // Sentence items are rebuilt from the three edited texts rather than taken from
        // `_lessonSentences`, so manual edits made after translation are what get saved.
        if (string.IsNullOrWhiteSpace(Context))
        {
            await Shell.Current.DisplayAlertAsync("錯誤", "內容不可空白", "OK");
            return;
        }

        // `SplitIntoLines` must split the three texts the same way, because items pair lines by
        // index.
        var targets = StringExtension.SplitIntoLines(Context);
        var natives = StringExtension.SplitIntoLines(Native);
        var nativeChunks = StringExtension.SplitIntoLines(NativeChunks);

        if (!await ValidateLineCounts(targets, natives, nativeChunks)) return;

        IsBusy = true;

        // A course uid is used only when the course option is checked and the selected course has
        // a uid; otherwise the lesson is saved standalone.
        var courseUid = IsCheckedCourse && !string.IsNullOrEmpty(SelectedCourse?.LessonUid)
            ? SelectedCourse.LessonUid
            : null;

        // The next lesson number is requested for that course, or with a null uid when standalone.
        var lessonNo = await _lessonService.GetNextLessonNumberAsync(courseUid);
        var lessonType = _isDialog ? LessonType.Dialogue : LessonType.Article;

        // The lesson, its items and all translations are handed to one `AddLessonSentencesAsync`
        // call.
        editingLesson = CreateLesson(_lessonUid, courseUid, lessonType, lessonNo, _langTarget, _langNative);
        _lessonSentences = CreateLessonItems(_isDialog, _lessonUid, targets, natives, nativeChunks);

        // Each item yields two translations and the title adds one more. For example, 3 sentences
        // give 7 translation rows.
        var translations = await CreateTranslationsAsync(_lessonUid, _lessonSentences, _langTarget, _langNative);
        translations.Add(_translationService.CreateTranslation(
            _langTarget, _langNative,
            _lessonUid, nameof(Lesson), nameof(LessonTitle),
            _lessonUid, NativeTitle, "",
            AppSettings.TranslatorProvider,
            AppSettings.TranslatorAIModel,
            UserSession.Instance.UserId));

        await _lessonService.AddLessonSentencesAsync(editingLesson, _lessonSentences, translations, null, ct);

        IsBusy = false;
        // After saving, navigation goes to the library route.
        await Shell.Current.GoToAsync("///mylibrary");
    }

    /// <summary>
    /// Empty native or chunk texts mean no translation has run yet. Any difference in line counts
    /// is reported with all three counts. Example: 5 target lines, 5 native lines and 4 chunk lines
    /// fail with "5, 5, 4".
    /// </summary>
    private async Task<bool> ValidateLineCounts(string[] targets, string[] natives, string[] nativeChunks)
    {
        if (natives.Length == 0 || nativeChunks.Length == 0)
        {
            await Shell.Current.DisplayAlertAsync("Alert", "存檔前，請先按「A⇆文」進行翻譯", "OK");
            return false;
        }

        if (targets.Length != natives.Length || nativeChunks.Length != natives.Length)
        {
            await Shell.Current.DisplayAlertAsync("Alert", $"句數不一致：原文={targets.Length}, 翻譯={natives.Length}, Chunking翻譯={nativeChunks.Length}", "OK");
            return false;
        }

        return true;
    }

    /// <summary>
    /// The chosen type is kept unless the source URL yields a video id. Null optional fields are
    /// stored as empty strings.
    /// </summary>
    private Lesson CreateLesson(string lessonUid, string courseUid, LessonType lessonType, int lessonNo, string langTarget, string langNative)
    {
        var videoId = YTUrlHelper.GetVideoId(SourceUrl);
        // A YouTube video id in the source URL overrides the chosen type with Video.
        if (!string.IsNullOrEmpty(videoId)) lessonType = LessonType.Video;

        // The lesson is saved as public, with creation and update times in UTC.
        return new Lesson
        {
            LessonUid = lessonUid,
            CourseUid = courseUid,
            LessonType = lessonType,
            LessonNo = lessonNo,
            LessonTitle = LessonTitle,
            NativeTitle = NativeTitle,
            Level = Level ?? "",
            Memo = Memo ?? "",
            SourceUrl = SourceUrl ?? "",
            VideoId = videoId,
            Duration = Duration ?? "",
            Length = Context?.Length,
            LangTarget = langTarget,
            LangNative = langNative,
            CategoryID = SelectedCategory?.Id ?? "",
            RoleID = SelectedRole?.Id ?? "",
            Visibility = VisibilityLevel.Public,
            OwnerId = _ownerId,
            CreatedBy = _userId,
            UpdatedBy = _userId,
            CreatedAt = DateTime.UtcNow,
            UpdatedAt = DateTime.UtcNow
        };
    }

    /// <summary>
    /// Builds one `Sentence` item per target line, numbered from 1 in line order. `natives` and
    /// `nativeChunks` may be null, as in extraction, but when present they must have at least as
    /// many lines as `targets`.
    /// </summary>
    private List<LessonItem> CreateLessonItems(bool isDialog, string lessonUid, string[] targets, string[] natives, string[] nativeChunks)
    {
        var lessonSentences = new List<LessonItem>();

        for (int i = 0; i < targets.Length; i++)
        {
            var speaker = "";
            var target = targets[i];
            var native = natives != null ? natives[i] : null;
            var nativeChunk = nativeChunks != null ? nativeChunks[i] : null;

            if (isDialog)
            {
                // For dialogues, the speaker comes from the target line and is dropped from the
                // native and chunk lines, so "A: Hi" with native "A: Hola" gives speaker "A",
                // target "Hi" and native "Hola".
                var (spk, msg) = target.SplitSpeakerAndContent();
                speaker = spk;
                target = msg;
                if (native != null) native = native.SplitSpeakerAndContent().Content;
                if (nativeChunk != null) nativeChunk = nativeChunk.SplitSpeakerAndContent().Content;
            }

            var item = new LessonItem
            {
                LessonItemUid = Guid.NewGuid().ToString(),
                LessonUid = lessonUid,
                ItemType = LessonItemType.Sentence,
                OrderNo = i + 1,
                Speaker = speaker,
                TargetChunks = target,
                Native = native,
                NativeChunks = nativeChunk,
                OwnerId = _ownerId,
                CreatedBy = _userId,
                UpdatedBy = _userId
            };

            lessonSentences.Add(item);
        }

        return lessonSentences;
    }

    /// <summary>
    /// Creates two translations per item: the native text under field "Target" and the native
    /// chunks under "TargetChunks", both keyed by the item uid. The voice is chosen from the item's
    /// speaker. Nothing is awaited inside, so the result is produced synchronously.
    /// </summary>
    private async Task<List<Translation>> CreateTranslationsAsync(string lessonUid, List<LessonItem> items, string langTarget, string langNative)
    {
        var stores = new List<Translation>();
        foreach (var s in items)
        {
            var targetVoice = VoiceHelper.GetNativeVoice(s.Speaker, langTarget, langNative);
            var provider = AppSettings.TranslatorProvider;
            var aiModel = AppSettings.TranslatorAIModel;
            var userId = UserSession.Instance.UserId;

            stores.Add(_translationService.CreateTranslation(langTarget, langNative, lessonUid, nameof(LessonItem), nameof(s.Target), s.LessonItemUid, s.Native, targetVoice, provider, aiModel, userId));
            stores.Add(_translationService.CreateTranslation(langTarget, langNative, lessonUid, nameof(LessonItem), nameof(s.TargetChunks), s.LessonItemUid, s.NativeChunks, targetVoice, provider, aiModel, userId));
        }

        return stores;
    }

    /// <summary>
    /// Fills `_lessonSentences` if needed, then extracts words and phrases, which `ExtractWords`
    /// and `ExtractPhrases` already store. Words not yet in the bank by lemma get AI-generated
    /// entries. The command then builds translations, wraps the items for display after linking
    /// each one to its sentence, and writes words, translations and word forms in one call.
    /// </summary>
    [RelayCommand]
    private async Task ExtractLessonWordsAndPhrasesAsync(CancellationToken ct = default)
    {
        if (string.IsNullOrWhiteSpace(Context))
        {
            await Shell.Current.DisplayAlert("Alert", "請輸入課文!", "OK");
            return;
        }

        IsBusy = true;

        try
        {
            // _lessonSentences is null until AI chunking, Save or SetLessonUid has run. When it is
            // null or empty, items are rebuilt from Context with no translations.
            if (_lessonSentences == null || _lessonSentences.Count == 0)
            {
                var lines = StringExtension.SplitIntoLines(Context);
                _lessonSentences = CreateLessonItems(_isDialog, _lessonUid, lines, null, null);
            }

            var model = AIModelSelectedOption;

            // 1) 產生 AI 取詞彙/片語
            var newWords = await ExtractWords(_lessonUid, _lessonSentences, _langTarget, _langNative, WordCount, model);
            // Words are extracted before phrases; the two calls are independent apart from sharing
            // the sentence list.
            var newPhrases = await ExtractPhrases(_lessonUid, _lessonSentences, _langTarget, _langNative, PhraseCount, model);
            var allItems = new List<LessonItem>();
            allItems.AddRange(newWords);
            allItems.AddRange(newPhrases);

            // 2) AI 生字庫
            var findInWords = await _wordService.GetListFromLessonWordItemsByLemmaAsync(newWords);
            // Words whose lemma is already in the bank are linked and added to `_lessonWords`;
            // only the rest are sent for AI generation.
            var toLookup = ProcessLessonWords(newWords, findInWords, _lessonWords);

            // Only the word forms are used from the result. The new words reach the final save
            // through the `SourceEntity` that `AICreateWordBankAsync` sets on the looked-up items.
            var wTuple = await AICreateWordBankAsync(toLookup, model);
            List<WordForm> wordForms = wTuple.WordForms;
            // 3) 建立翻譯
            var translations = await CreateTranslationsAsync(_lessonUid, allItems, _langTarget, _langNative);

            // 4) render
            foreach (var item in allItems)
            {
                // Words that received a bank entry get a detail wrapper for display; items left
                // without a `Word` entity are shown without one.
                var wrap = new VocabWrapper(item, _ttsService);

                if (item.SourceEntity is Word e)
                    wrap.WordDetail = new WordWrapper(e);

                // A word keeps an already attached sentence. Otherwise it is linked by
                // `SentenceItemUid`, then by text containment, and the found uid is written back.
                if (item.ItemType == LessonItemType.Word)
                {
                    if (item.Sentence == null)
                    {
                        item.Sentence = _lessonSentences.Find(s => s.LessonItemUid == item.SentenceItemUid);

                        if (item.Sentence == null)
                        {
                            item.Sentence = ResolveSentenceByChunks(_lessonSentences, item.TargetChunks);
                            // 補回 SentenceItemUid，避免你後面再用 uid 找不到
                            item.SentenceItemUid = item.Sentence?.LessonItemUid;
                        }
                    }

                    WordItems.Add(wrap);
                }
                else if (item.ItemType == LessonItemType.Phrase)
                {
                    // Phrases are always re-linked from their `SentenceItemUid` before falling
                    // back to text containment.
                    item.Sentence = _lessonSentences.Find(s => s.LessonItemUid == item.SentenceItemUid);
                    if (item.Sentence == null)
                    {
                        item.Sentence = ResolveSentenceByChunks(_lessonSentences, item.TargetChunks);
                        // 補回 SentenceItemUid，避免你後面再用 uid 找不到
                        item.SentenceItemUid = item.Sentence?.LessonItemUid;
                    }

                    PhraseItems.Add(wrap);
                }
            }

            // 5) 寫入 DB
            await _lessonService.AddLessonWordsAsync(true, _lessonUid, allItems, translations, toLookup.Select(l => l.SourceEntity as Word).Where(w => w != null).ToList(), wordForms, ct);

            // The counts are the numbers of items the AI returned, including words linked to
            // existing bank entries.
            await Shell.Current.DisplayAlert("完成", $"找到 {newWords.Count} 生字 / {newPhrases.Count} 片語", "OK");
        }
        catch (Exception ex)
        {
            // Any failure is logged both to the injected logger and to `LogHelper`; the user sees
            // only a generic alert.
            _log.LogError(ex.Message ?? "");
            await Shell.Current.DisplayAlert("Alert", "無法完成!", "OK");
            LogHelper.Error("ExtractLessonWordsAndPhrasesAsync:" + ex.Message);
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Finds a sentence of the current lesson whose target text contains the given chunk, ignoring
    /// case. Blank input returns null. With `Take(1)` the list holds zero or one item, so the
    /// result is the first match in list order, or null when none matches.
    /// </summary>
    public LessonItem ResolveSentenceByChunks(List<LessonItem> lessonSentences, string targetChunks)
    {
        var normTarget = targetChunks;

        if (string.IsNullOrWhiteSpace(normTarget))
            return null;

        // 先用包含比對，挑出唯一候選
        var candidates = lessonSentences
            .Where(s =>
                s.LessonUid == _lessonUid &&
                s.ItemType == LessonItemType.Sentence &&
                s.TargetChunks.Contains(normTarget, StringComparison.OrdinalIgnoreCase)
            )
            .Take(1)
            .ToList();

        if (candidates.Count != 1)
            return null;

        return candidates[0];
    }

    /// <summary>
    /// Matches by exact, case-sensitive lemma using the default dictionary comparer. When the bank
    /// holds several words for one lemma, the first is used. Matched items are linked and appended
    /// to `currentLessonWords`, and unmatched ones are returned. Example: new lemmas "run" and "go"
    /// with only "run" stored return just the "go" item.
    /// </summary>
    private List<LessonItem> ProcessLessonWords(List<LessonItem> newLessonWords, List<Word> existInWords, List<LessonItem> currentLessonWords)
    {
        var wordDict = existInWords
            .GroupBy(w => w.Lemma) // 同一個 text 可能多個 wordId
            .ToDictionary(g => g.Key, g => g.First());

        var notExistWords = new List<LessonItem>();

        foreach (var item in newLessonWords)
        {
            if (wordDict.TryGetValue(item.Lemma, out var w))
            {
                item.SourceTable = "Word";
                item.SourceId = w.WordId;
                item.SourceEntity = w;
                currentLessonWords.Add(item);
            }
            else
            {
                notExistWords.Add(item);
            }
        }

        return notExistWords;
    }

    /// <summary>
    /// Asks the AI for up to `count` new words, passing the targets of `_lessonWords` as entries
    /// that already exist. Each item is linked to a bank word matched case-insensitively by lemma;
    /// otherwise a word is generated and queued. A failure on one item is logged and the loop
    /// continues. All items, including failed ones, are saved at the end.
    /// </summary>
    private async Task<List<LessonItem>> ExtractWords(string _lessonUid, List<LessonItem> sentenceItems, string langTarget, string langNative, int count, string model)
    {
        if (count == 0) return new();

        var exists = new List<string>();
        if (_lessonWords != null) exists = _lessonWords.Select(i => i.Target).ToList();

        var items = await _aiWordResponsesService.ExtractLessonNewWordsAsync(
             _lessonUid, sentenceItems, langTarget, langNative, LessonItemType.Word, count,
             _ownerId, _userId, exists,
             model: model
             );
        var inList = await _wordService.GetListFromLessonWordItemsAsync(items);
        var createdWords = new List<Word>();
        foreach (var item in items)
        {
            try
            {
                // The item's native text is stored as the translation of its `TargetChunks` field
                // before any linking, so it exists even when linking fails.
                await _translationService.AddOrUpdateAsync(
                        langTarget, langNative, _lessonUid, nameof(LessonItem), nameof(item.TargetChunks), item.LessonItemUid, item.Native, "");

                item.SourceTable = "Word";
                var w = inList.FirstOrDefault(w => w.Lemma.ToLower() == item.Target.ToLower());
                if (w != null)
                {
                    item.SourceId = w.WordId;
                    continue;
                }

                // Field labels requested from the AI word generator; the same set is used wherever
                // word info is generated in this class.
                var labels = new List<string> { "WordTense", "Lemma", "Level", "PartofSpeech", "GrammarPoint", "Definition", "Example", "Translation", "IPA" };

                var id = Guid.NewGuid().ToString();
                item.SourceId = id;
                // `item.SourceId` gets a fresh uid before generation, and `w` from here on is the
                // generated word.
                var createdWord = await _aiWordResponsesService.GenerateWordInfoAsync(_lessonUid, item, _langTarget, _langNative, labels, model);
                w = createdWord;

                // A generated word with a non-empty form is skipped, and its item linked to the
                // stored word, when the bank already holds its lemma, so the bank keeps one entry
                // per lemma while the lesson can still list it.
                if (w.WordForm != "")
                {
                    var found = await _wordService.GetByWordAsync(w.Lemma);
                    if (found != null)
                    {
                        // 跳過: 和字庫中單字有重複, 一個字庫裡不能有兩個，但Lesson可以有兩個
                        item.SourceId = found.WordId;
                        continue;
                    }
                }

                // For a word with an inflected form, the surface text is stored as a word form
                // unless one already exists. This write is immediate, unlike the batched forms in
                // `AICreateWordBankAsync`.
                if (w.WordForm != "")
                {
                    var wf = await _wordFormService.FindByInflectedFormAsync(item.Target);
                    if (wf == null)
                    {
                        wf = new WordForm
                        {
                            FormId = Guid.NewGuid().ToString(),
                            LexemeId = w.LexemeId,
                            FormText = item.Target,
                            Tense = w.WordTense,
                            Note = ""
                        };
                        await _wordFormService.AddAsync(wf);
                    }
                }

                createdWords.Add(w);

                // The generated native meaning is stored as the translation of the word's lemma,
                // keyed by the word id.
                await _translationService.AddOrUpdateAsync(
                        langTarget, langNative, _lessonUid, nameof(Word), nameof(Word.Lemma), w.WordId, w.NativeMeaning, "");
            }
            catch (Exception v)
            {
                LogHelper.Error("ImportLessonViewModel.ExtractWords:\n" + v.Message);
            }
        }

        // New words are written in one batch, and only when there are any.
        if (createdWords.Count > 0) await _wordService.AddWordsAsync(createdWords);
        await _itemService.AddItemsAsync(items);

        return items;
    }

    /// <summary>
    /// Links each word to a sentence, generates bank entries for all of them in one AI call, and
    /// matches the results back to items by exact form text. Matched items are linked, updated in
    /// storage and added to `_lessonWords`. New inflected forms are returned rather than saved
    /// here. Items with no matching form stay unlinked. An empty input returns two empty lists.
    /// </summary>
    private async Task<(List<Word> NewWords, List<WordForm> WordForms)> AICreateWordBankAsync(List<LessonItem> newLessonWords, string model)
    {
        var createdWords = new List<Word>();
        var wordForms = new List<WordForm>();

        if (newLessonWords.Count == 0) return (createdWords, wordForms);

        var labels = new List<string> { "WordTense", "Lemma", "Level", "PartofSpeech", "GrammarPoint", "Definition", "Example", "Translation", "IPA" };

        foreach (var item in newLessonWords)
        {
            // The sentence is resolved before generation so the AI call can see each word's
            // sentence, by uid first and then by text containment.
            item.Sentence = _lessonSentences.Find(s => s.LessonItemUid == item.SentenceItemUid);

            if (item.Sentence == null)
            {
                item.Sentence = ResolveSentenceByChunks(_lessonSentences, item.TargetChunks);
                // 補回 SentenceItemUid，避免你後面再用 uid 找不到
                item.SentenceItemUid = item.Sentence?.LessonItemUid;
            }
        }

        var newWords = await _aiWordResponsesService.GenerateWordsInfoAsync(_lessonUid, newLessonWords, _langTarget, _langNative, labels, model);

        // Keyed by the generated surface form, with the first word kept per form; an item matches
        // only when its `Target` equals that form exactly.
        var newWordDict = newWords
           .GroupBy(w => w.WordForm)
           .ToDictionary(g => g.Key, g => g.First());

        foreach (var item in newLessonWords)
        {
            if (newWordDict.TryGetValue(item.Target, out var nw))
            {
                item.SourceTable = "Word";
                item.SourceId = nw.WordId;
                item.SourceEntity = nw;
                var entity = WordItems.FirstOrDefault(v => v.ItemUid == item.LessonItemUid);
                if (entity != null)
                    entity.WordDetail = new WordWrapper(nw);
                _lessonWords.Add(item);
                await _itemService.UpdateSourceAsync(item.LessonItemUid, "Word", nw.WordId);

                createdWords.Add(nw);
                // A form is added only when it differs from the lemma. Example: target "went"
                // generated with form "went" and lemma "go" queues a form "went" for that lexeme,
                // unless "went" is already stored. A target "go" with lemma "go" adds none.
                if (nw.WordForm != "" && nw.WordForm != item.Lemma)
                {
                    var wf = await _wordFormService.FindByInflectedFormAsync(item.Target);
                    if (wf == null)
                    {
                        wf = new WordForm
                        {
                            FormId = Guid.NewGuid().ToString(),
                            LangTarget = _langTarget,
                            LexemeId = nw.LexemeId,
                            FormText = item.Target,
                            FormTextNorm = LexemeHelper.NormalizeSurface(item.Target),
                            Tense = nw.WordTense,
                            Note = "",
                            CreatedBy = _userId,
                            UpdatedBy = _userId
                        };
                        // Queued only; the caller saves these through `AddLessonWordsAsync`.
                        wordForms.Add(wf);
                    }
                }
            }
        }
        return (createdWords, wordForms);
    }

    /// <summary>
    /// Works like `ExtractWords` but for phrases. Existing phrases are matched case-insensitively
    /// on their text, and unmatched phrases are created with `SourceTable` "LessonItem". The item's
    /// native text is stored as a translation for both the item and any new phrase. A failure on
    /// one item is logged and the loop continues.
    /// </summary>
    private async Task<List<LessonItem>> ExtractPhrases(string _lessonUid, List<LessonItem> sentenceItems, string langTarget, string langNative, int count, string model)
    {
        if (count == 0) return new();

        var exists = new List<string>();
        if (_lessonPhrases != null) exists = _lessonPhrases.Select(i => i.Target).ToList();

        var items = await _aiPhraseResponsesService.ExtractLessonPhrasesAsync(_lessonUid, sentenceItems, langTarget, langNative, count,
            _ownerId, _userId, exists,
             model: model
             );
        var phrases = await _phraseService.GetListFromLessonItemsAsync(items);
        var createdPhrases = new List<WordPhrase>();
        foreach (var item in items)
        {
            try
            {
                await _translationService.AddOrUpdateAsync(
                        langTarget, langNative, _lessonUid, nameof(LessonItem), nameof(item.TargetChunks), item.LessonItemUid, item.Native, "");

                item.SourceTable = "WordPhrase";
                var p = phrases.FirstOrDefault(p => p.PhraseText.ToLower() == item.Target.ToLower());

                if (p != null) item.SourceId = p.PhraseId;
                else
                {
                    var id = Guid.NewGuid().ToString();
                    item.SourceId = id;
                    p = new WordPhrase
                    {
                        PhraseId = id,
                        Language = langTarget,
                        PhraseType = item.PhraseType,
                        PhraseText = item.Target,
                        SourceTable = "LessonItem",
                        CreatedBy = UserSession.Instance.UserId
                    };
                    createdPhrases.Add(p);

                    await _translationService.AddOrUpdateAsync(
                          langTarget, langNative, _lessonUid, nameof(WordPhrase), nameof(WordPhrase.PhraseText), p.PhraseId, item.Native, "");
                }
            }
            catch (Exception v)
            {
                LogHelper.Error("ImportLessonViewModel.ExtractPhrases:\n" + v.Message);
            }
        }
        // New phrases are added in one batch before the items are saved.
        if (createdPhrases.Count > 0) _phraseService.AddPhrasesAsync(createdPhrases);

        await _itemService.AddItemsAsync(items);
        return items;
    }

    [RelayCommand]
    private async Task AddAIWordAsync(VocabWrapper wrapper)
    {
        // Offline, the command shows an alert and does nothing.
        if (!NetworkService.IsWebOnline)
        {
            await Shell.Current.DisplayAlert("Alert", "離線狀態無法操作本功能!", "OK");
            return;
        }

        // Regenerates bank information for the one word wrapped by `wrapper`. A null result leaves
        // the wrapper and storage untouched.
        var labels = new List<string> { "WordTense", "Lemma", "Level", "PartofSpeech", "GrammarPoint", "Definition", "Example", "Translation", "IPA" };
        var model = AIModelSelectedOption;
        var word = await _aiWordResponsesService.GenerateWordInfoAsync(_lessonUid, wrapper.Entity, _langTarget, _langNative, labels, model);
        if (word == null) return;
        wrapper.Native = word.NativeMeaning;
        wrapper.WordDetail = new WordWrapper(word);

        OnPropertyChanged(nameof(Native));

        var itemUid = wrapper.ItemUid;
        // The lesson item is re-linked to the regenerated word by its item uid.
        await _itemService.RenewLessonWordAsync(word, itemUid);
    }

    [RelayCommand]
    private async Task DeleteLessonWordAsync(VocabWrapper wrapper)
    {
        // Deletion stops when the item has no owner while the session has one, or when the current
        // user did not create the item. Otherwise the item is deleted from storage, from
        // `_lessonWords` and from the displayed list.
        var ownerId = UserSession.Instance.OwnerId;
        if (wrapper.Entity.OwnerId == null && ownerId != null) return;
        if (wrapper.Entity.CreatedBy != _userId) return;

        await _itemService.DeleteLessonItemAsync(wrapper.Entity);

        _lessonWords.Remove(wrapper.Entity);
        // `WordItems` is bound to the UI, so the removal is posted to the main thread.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            WordItems.Remove(wrapper);
        });
    }

    // 播放發音
    [RelayCommand]
    private async Task SpeakAsync(string text)
    {
        // Uses the target-language voice chosen at construction, so a language change after
        // construction does not change the voice.
        await _ttsService.PlayTextAsync(_lessonUid, AppSettings.TtsProvider, text, _targetVoice,
            false, 100, 1, 0, true);
    }

    /// <summary>
    /// Resets only the visible texts and lists. `_lessonUid`, `_lessonSentences`, `_lessonWords`
    /// and `_isDialog` keep their values for the next command.
    /// </summary>
    public void ClearContent()
    {
        PageTitle = "課程匯入";
        Level = "";
        LessonTitle = "";
        NativeTitle = "";
        Context = "";
        Native = "";
        NativeChunks = "";
        WordItems.Clear();
        PhraseItems.Clear();
    }

    /// <summary>
    /// Prefills the form from a source with an existing uid, so a later save uses that uid.
    /// `ContextLength` reads `Context` directly, so `context` must not be null.
    /// </summary>
    public async void SetContext(string lessonUid, string sourceUrl, string lessonTitle, string context, string duration, string level)
    {
        _lessonUid = lessonUid;
        SourceUrl = sourceUrl;
        LessonTitle = lessonTitle;

        Duration = duration;
        Context = context;
        ContextLength = Context.Length;
        Level = level;
        ShowNative = true;
    }

    /// <summary>
    /// Switches to vocabulary mode for a stored lesson. It loads the lesson and its items, rebuilds
    /// the three texts from the sentence items, and rebuilds the word and phrase lists with their
    /// sentences. Words are attached to bank details where a bank word's id equals the item's
    /// `SourceId`.
    /// </summary>
    public async void SetLessonUid(string lessonUid)
    {
        PageTitle = "AI 找生字片語";
        _lessonUid = lessonUid;

        var editingLesson = await _lessonService.GetLessonByUidAsync(lessonUid, _langNative);
        EditingLesson = editingLesson;

        // The course object is looked up in `Courses` as currently loaded; it is null when the
        // course is not among them.
        EditingLesson.Course = Courses.FirstOrDefault(x => x.LessonUid == EditingLesson.CourseUid);

        LessonTitle = editingLesson.LessonTitle;
        NativeTitle = editingLesson.NativeTitle;

        var preItems = await _itemService.GetListByLessonAsync(
             UserSession.Instance.UserId,
             _lessonUid, _langTarget, _langNative, ct: default
             );
        // Items are split by type. Sentences keep the service's order, and their texts are joined
        // with `Environment.NewLine`.
        _lessonSentences = preItems.Where(i => i.ItemType == LessonItemType.Sentence).ToList();
        Context = string.Join(Environment.NewLine, _lessonSentences.Select(i => i.TargetChunks));
        Native = string.Join(Environment.NewLine, _lessonSentences.Select(i => i.Native));
        NativeChunks = string.Join(Environment.NewLine, _lessonSentences.Select(i => i.NativeChunks));

        _lessonWords = preItems.Where(i => i.ItemType == LessonItemType.Word).ToList();
        // Bank words are fetched in one call, and each word item is matched by `SourceId`.
        var inList = await _wordService.GetListFromLessonWordItemsAsync(_lessonWords);
        WordItems.Clear();
        foreach (var lessonWord in _lessonWords)
        {
            lessonWord.Sentence = preItems.Find(x => x.LessonItemUid == lessonWord.SentenceItemUid);
            var wrapper = new VocabWrapper(lessonWord, _ttsService);
            WordItems.Add(wrapper);
            var w = inList.FirstOrDefault(w => w.WordId == lessonWord.SourceId);
            if (w != null)
            {
                wrapper.WordDetail = new WordWrapper(w);
            }
        }

        // Phrases are only wrapped and linked to their sentence; no phrase details are loaded.
        _lessonPhrases = preItems.Where(i => i.ItemType == LessonItemType.Phrase).ToList();

        PhraseItems.Clear();
        foreach (var lessonPhrase in _lessonPhrases)
        {
            lessonPhrase.Sentence = preItems.Find(x => x.LessonItemUid == lessonPhrase.SentenceItemUid);

            var wrapper = new VocabWrapper(lessonPhrase, _ttsService);
            PhraseItems.Add(wrapper);
        }

        // Selecting the course runs the `SelectedCourse` setter, which saves the lesson only if
        // its course uid changes.
        IsTranslating = false;
        IsVocab = true;
        SyncSelectedCourseFromLesson();
        ShowNative = false;
    }

    private async void InitializePickers()
    {
        IsBusy = true;

        try
        {
        }
        finally
        {
            IsBusy = false;
        }
    }

    /// <summary>
    /// Builds up to 20 speakers found in the text, including a narrator. Each gets its own copy of
    /// both voice pools, with the first voice of each preselected, or null for an empty pool.
    /// </summary>
    public void BuildSpeakerVoiceOptions(
        string contextRaw,
        IEnumerable<SettingOption> targetVoicePool,
        IEnumerable<SettingOption> nativeVoicePool)
    {
        Speakers.Clear();

        foreach (var spk in SpeakerExtractor.GetSpeakers(contextRaw, includeNarrator: true).Take(20))
        {
            Speakers.Add(new SpeakerVoiceOption
            {
                Speaker = spk,
                TargetVoices = targetVoicePool.ToList(),
                NativeVoices = nativeVoicePool.ToList(),
                SelectedTargetVoice = targetVoicePool.FirstOrDefault(),
                SelectedNativeVoice = nativeVoicePool.FirstOrDefault()
            });
        }
    }

    /// <summary>
    /// The toggle is persisted at once and flagged as a changed condition in settings.
    /// </summary>
    partial void OnChunkByAIChanged(bool value)
    {
        AppSettings.ChunkByAI = value;
        AppSettings.ConditionChanged = true;
    }

    /// <summary>
    /// Keeps `NotShowNative` the inverse of `ShowNative` for bindings that need the negation.
    /// </summary>
    partial void OnShowNativeChanged(bool value)
    {
        NotShowNative = !value;
    }
}
