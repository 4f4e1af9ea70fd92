/*
 * Backs the settings page. It fills three language pickers from the language service and the
 * user's language repository, and mirrors each setting between bindable properties and the static
 * AppSettings store. It also applies font size and theme to the running app's resources. The
 * constructor copies stored values into the properties, and each generated On...Changed hook
 * writes a changed value back to AppSettings. TransferLanguage reads the grammar groups, lessons,
 * lesson items, phrases and words stored for the current target language and hands them to the
 * matching localization services, with the selected native language as destination.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Translations;
using RenraVel.Services.Translators;
using RenraVel.Themes;
using Lucene.Net.Support;
using System.Collections.ObjectModel;
using System.Windows.Input;


namespace RenraVel.ViewModels;

public partial class SettingViewModel : ObservableObject
{
    private readonly LanguageService _langService;
    private readonly IUserLanguageRepository _langRepo;
    private readonly IMasterDataRepository _masterDataRepo;
    private readonly IAITranslatorService _transferService;
    /// <summary>
    /// These localization and content services are read only by TransferLanguage.
    /// </summary>
    private readonly WordLocalizationService _wordLocalization;
    private readonly Services.IWordService _wordService;
    private readonly WordPhraseLocalizationService _phraseLocalization;
    private readonly Services.IWordPhraseService _phraseService;
    private readonly Services.Translations.ILessonLocalizationService _lessonLocalization;
    private readonly Services.LocalServices.ILessonLocalService _lessonService;
    private readonly Services.LocalServices.ILessonItemLocalService _lessonItemService;
    private readonly GrammarLocalizationService _grammarLocalization;
    private readonly Services.IGrammarService _grammarService;
    #region UI Props
    /// <summary>
    /// Selected items of the three pickers; their change hooks below store the chosen Code in
    /// AppSettings.
    /// </summary>
    [ObservableProperty] Zalrator.Application.Models.LanguageItem selectedAppLanguage;
    [ObservableProperty] Zalrator.Application.Models.LanguageItem selectedNativeLanguage;
    [ObservableProperty] Zalrator.Application.Models.LanguageItem selectedTargetLanguage;
    private bool _suppressSelectedLanguageChanged = false;
    /// <summary>
    /// Get-only collections refilled in place with Clear/Add, so bindings keep the same instance.
    /// </summary>
    public ObservableCollection<Zalrator.Application.Models.LanguageItem> AppLanguages { get; } = new();
    public ObservableCollection<Zalrator.Application.Models.LanguageItem> NativeLanguages { get; } = new();
    public ObservableCollection<Zalrator.Application.Models.LanguageItem> TargetLanguages { get; } = new();

    [ObservableProperty] private bool isBilingual;

    /// <summary>
    /// ApplyFontSize maps any value other than "Small" or "Large" to the middle size.
    /// </summary>
    [ObservableProperty] string fontSize = "Middle"; // Small / Middle / Large
    public List<string> FontSizeOptions { get; } = new() { "Small", "Middle", "Large" };

    /// <summary>
    /// Any value other than "Dark" selects the light theme in ApplyReadingMode.
    /// </summary>
    [ObservableProperty] string readingMode = "Light";
    public List<string> ReadingModeOptions { get; } = new() { "Light", "Dark" };

    [ObservableProperty] private bool twoPanesMode = true;

    // ---- Translator open-api Select ---- #
    private string _selectedOption;
    /// <summary>
    /// Stores the choice, then derives the translator provider and model from it into AppSettings.
    /// </summary>
    public string SelectedOption
    {
        get => _selectedOption;
        set
        {
            SetProperty(ref _selectedOption, value);
            ParseSelection(value);   // ← 呼叫解析
        }
    }
    /// <summary>
    /// Only the prefix decides: "Azure..." clears the model, while "OpenAI..." keeps the text after
    /// the first hyphen. For example, "OpenAI - gpt-4o-mini" splits into at most two parts, "OpenAI
    /// " and " gpt-4o-mini", and trimming gives "gpt-4o-mini" with its inner hyphens intact. Other
    /// values leave AppSettings unchanged.
    /// </summary>
    private void ParseSelection(string value)
    {
        if (value.StartsWith("Azure"))
        {
            AppSettings.TranslatorProvider = "Azure";
            AppSettings.TranslatorAIModel = string.Empty;
        }
        else if (value.StartsWith("OpenAI"))
        {
            AppSettings.TranslatorProvider = "OpenAI";
            AppSettings.TranslatorAIModel = value.Split('-', 2)[1].Trim();
        }
    }
    /// <summary>
    /// Each entry begins with a prefix ParseSelection checks; OpenAI entries carry the model name
    /// after the first hyphen.
    /// </summary>
    public ObservableCollection<string> TranslatorOptions { get; } = new()
    {
        "Azure Translator",
        "OpenAI - gpt-3.5-turbo",
        "OpenAI - gpt-4o-mini",
        "OpenAI - GPT-5-mini"
    };

    [ObservableProperty] private bool askForShareAfterRecord = true;

    [ObservableProperty] private bool maskByGradeEnabled = true;

    [ObservableProperty] private bool globalColor = true;

    [ObservableProperty] string appVersion = "";
    #endregion

    public SettingViewModel(
        LanguageService langService,
        IUserLanguageRepository langRepo,
        IMasterDataRepository masterDataRepo,
        WordLocalizationService wordLocalization,
        Services.IWordService wordService,
        WordPhraseLocalizationService phraseLocalization,
        Services.IWordPhraseService phraseService,
        Services.Translations.ILessonLocalizationService lessonLocalization,
        Services.LocalServices.ILessonLocalService lessonService,
        Services.LocalServices.ILessonItemLocalService lessonItemService,
        GrammarLocalizationService grammarLocalization,
        Services.IGrammarService grammarService)
    {
        _langService = langService;
        _langRepo = langRepo;
        _masterDataRepo = masterDataRepo;
        _wordLocalization = wordLocalization;
        _wordService = wordService;
        _phraseLocalization = phraseLocalization;
        _phraseService = phraseService;
        _lessonLocalization = lessonLocalization;
        _lessonService = lessonService;
        _lessonItemService = lessonItemService;
        _grammarLocalization = grammarLocalization;
        _grammarService = grammarService;

        // Not awaited: each loader runs up to its first await, then the constructor continues, so
        // the lists and selections may fill after construction returns.
        LoadAppLanguagesAsync();
        LoadNativeLanguagesAsync();
        LoadTargetLanguagesAsync();

        LoadPreferences();
        IsBilingual = AppSettings.PlayNative;
        FontSize = AppSettings.FontSize;
        // Called directly because the generated setter skips OnFontSizeChanged when the stored
        // value equals the default "Middle"; ApplyReadingMode below is called for the same reason
        // with "Light".
        ApplyFontSize(FontSize);
        ReadingMode = AppSettings.ReadingMode;
        ApplyReadingMode(ReadingMode);
        TwoPanesMode = AppSettings.TwoPanesMode;
        GlobalColor = AppSettings.GlobalColor;
        AskForShareAfterRecord = AppSettings.AskForShareAfterRecord;
        MaskByGradeEnabled = AppSettings.MaskByGradeEnabled;

        AppVersion = Microsoft.Maui.ApplicationModel.AppInfo.Current.VersionString
            + " (" + Microsoft.Maui.ApplicationModel.AppInfo.Current.BuildString + ")";
    }
    /// <summary>
    /// Awaits the three loaders one after another, for callers that need the lists filled before
    /// continuing.
    /// </summary>
    public async Task LoadLanguageAsync()
    {
        await LoadAppLanguagesAsync();
        await LoadNativeLanguagesAsync();
        await LoadTargetLanguagesAsync();
    }
    /// <summary>
    /// Refills the app language list from the service and selects the entry matching
    /// AppSettings.AppLanguage, else "en", else null.
    /// </summary>
    private async Task LoadAppLanguagesAsync()
    {
        var lang = AppSettings.AppLanguage;
        var list = await _langService.GetAppLanguagesAsync(lang);

        AppLanguages.Clear();
        foreach (var i in list)
            AppLanguages.Add(i);

        var match = AppLanguages.FirstOrDefault(l => l.Code == AppSettings.AppLanguage);
        match ??= AppLanguages.FirstOrDefault(l => l.Code == "en");

        // Assigning runs OnSelectedAppLanguageChanged when the item differs, which writes the code
        // back and reapplies the language, so an "en" fallback also changes the stored app
        // language.
        SelectedAppLanguage = match;
    }
    /// <summary>
    /// Builds the list from the user's stored target languages with raw codes as Display. It then
    /// swaps in the name the service gives for the current app language, and codes the service
    /// lacks keep their code as Display.
    /// </summary>
    private async Task LoadTargetLanguagesAsync()
    {
        var lang = AppSettings.AppLanguage;   // ← 抓目前語言 code
        var list = await _langRepo.GetMyTargetsAsync(UserSession.Instance.UserId);
        TargetLanguages.Clear();
        foreach (var i in list)
            TargetLanguages.Add(new Zalrator.Application.Models.LanguageItem { Code = i.Language, Display = i.Language });

        // ------- 查 Service 目前語言的語言列表 -------
        var dict = (await _langService.GetTargetLanguagesAsync(lang))
                        .ToDictionary(x => x.Code, x => x.Display);

        foreach (var item in TargetLanguages)
        {
            if (dict.TryGetValue(item.Code, out var newDisplay))
                item.Display = newDisplay;   // ← ★ INotifyPropertyChanged 會觸發
        }

        // Removing and re-adding the same items in their original order raises collection
        // notifications, so bound pickers receive the items again with their updated Display
        // texts.
        if (TargetLanguages.Count > 0)
        {
            // 先存起來
            var list2 = TargetLanguages.ToList();

            // 把原本的欄位清空
            TargetLanguages.Clear();

            // 再依原順序重新裝回去
            foreach (var item in list2)
                TargetLanguages.Add(item);
        }
        // Falls back to "en", then null; the target hook ignores null and an unchanged code.
        var match = TargetLanguages.FirstOrDefault(l => l.Code == AppSettings.LangTarget);
        match ??= TargetLanguages.FirstOrDefault(l => l.Code == "en");

        SelectedTargetLanguage = match;
    }

    /// <summary>
    /// Same steps as LoadTargetLanguagesAsync, for the user's native languages and
    /// AppSettings.LangNative.
    /// </summary>
    private async Task LoadNativeLanguagesAsync()
    {
        var lang = AppSettings.AppLanguage;   // ← 抓目前語言 code
        var list = await _langRepo.GetMyNativesAsync(UserSession.Instance.UserId);
        NativeLanguages.Clear();
        foreach (var i in list)
            NativeLanguages.Add(new Zalrator.Application.Models.LanguageItem { Code = i.Language, Display = i.Language });

        // ------- 查 Service 目前語言的語言列表 -------
        var dict = (await _langService.GetNativeLanguagesAsync(lang))
                        .ToDictionary(x => x.Code, x => x.Display);

        foreach (var item in NativeLanguages)
        {
            if (dict.TryGetValue(item.Code, out var newDisplay))
                item.Display = newDisplay;   // ← ★ INotifyPropertyChanged 會觸發
        }

        if (NativeLanguages.Count > 0)
        {
            // 先存起來
            var list2 = NativeLanguages.ToList();

            // 把原本的欄位清空
            NativeLanguages.Clear();

            // 再依原順序重新裝回去
            foreach (var item in list2)
                NativeLanguages.Add(item);
        }
        var match = NativeLanguages.FirstOrDefault(l => l.Code == AppSettings.LangNative);
        match ??= NativeLanguages.FirstOrDefault(l => l.Code == "en");

        // Unlike the target hook, the native hook writes LangNative on every non-null change.
        SelectedNativeLanguage = match;
    }


    /// <summary>
    /// Each LanguageChanged event raises PropertyChanged for the name "AppLanguage", so bindings on
    /// that name re-read.
    /// </summary>
    private void LoadPreferences()
    {
        LocalizationService.LanguageChanged += (_, _) =>
        {
            OnPropertyChanged("AppLanguage");
        };
    }
    /// <summary>
    /// A new Command is built on every read of this property; it only sets FontSize, whose change
    /// hook stores and applies the size.
    /// </summary>
    public ICommand SetFontSizeCommand => new Command<string>(value =>
    {
        FontSize = value;   // ← 單向：觸發 ObservableProperty → AppSettings
    });

    /// <summary>
    /// Returns early when no native language is selected. Otherwise each localization step is
    /// awaited before the next, and lesson items depend on the lesson UIDs fetched just before
    /// them.
    /// </summary>
    [RelayCommand]
    public async void TransferLanguage()
    {
        var sourceLang = AppSettings.LangTarget;
        var targetLang = SelectedNativeLanguage?.Code;
        if (targetLang == null) return;

        // No cancellation: every call in the chain gets CancellationToken.None.
        var ct = CancellationToken.None;

        // 1. 以目前 target lang 讀本地題庫

        #region Grammar Localize

        var groups = await _grammarService.GetGroupIdsByLangAsync(sourceLang, ct);
        await _grammarLocalization.GetGroupsLocalizedAsync(groups, sourceLang, targetLang, ct);
        #endregion

        #region Lesson Localize
        var lessonUids = await _lessonService.GetUidsByLangAsync(sourceLang, ct);
        await _lessonLocalization.GetLessonsLocalizedAsync(lessonUids, sourceLang, targetLang, ct);

        // Looks up items of the lessons just fetched, so this must follow the lesson query.
        var lessonItemUids = await _lessonItemService.GetUidsByLessonUids(lessonUids, ct);
        await _lessonLocalization.GetLessonItemsLocalizedAsync(lessonItemUids, sourceLang, targetLang, ct);
        #endregion

        #region WordPhrase Localize
        var phraseRecs = await _phraseService.GetListAsync(sourceLang);
        // Select is lazy; the ids are produced when the localization service enumerates them.
        var phraseIds = phraseRecs.Select(p => p.PhraseId);
        await _phraseLocalization.GetPhrasesLocalizedAsync(phraseIds, sourceLang, targetLang);
        #endregion

        #region Word Localize
        var wordRecs = await _wordService.GetListAsync(sourceLang);
        var wordIds = wordRecs.Select(w => w.WordId);
        await _wordLocalization.GetWordsLocalizedAsync(wordIds, sourceLang, targetLang);

        #endregion

    }
    [RelayCommand]
    public async Task ViewLogAsync()
    {
        // Commits the current app-language selection ("en" when none) and applies it before
        // opening the log page.
        AppSettings.AppLanguage = SelectedAppLanguage?.Code ?? "en";
        AppSettings.ApplyLanguage();
        await Shell.Current.GoToAsync("/LogViewerPage");
    }

    [RelayCommand]
    public async Task GoRegisterAsync()
    {
        await Shell.Current.GoToAsync("/RegisterPage");
    }

    partial void OnSelectedAppLanguageChanged(Zalrator.Application.Models.LanguageItem? value)
    {
        // A null selection is ignored, so the stored app language stays as it was.
        if (value == null) return;
        AppSettings.AppLanguage = value.Code;
        AppSettings.ApplyLanguage();
    }

    partial void OnSelectedNativeLanguageChanged(Zalrator.Application.Models.LanguageItem value)
    {
        if (value == null) return;
        AppSettings.LangNative = value.Code;
    }
    partial void OnSelectedTargetLanguageChanged(Zalrator.Application.Models.LanguageItem value)
    {
        if (value == null) return;
        // Skips when the code equals the stored target, so a list reload that reselects the same
        // language leaves CurrentLearningBookUid alone; a real change clears it.
        if (value.Code == AppSettings.LangTarget) return;
        AppSettings.LangTarget = value.Code;
        AppSettings.CurrentLearningBookUid = "";
    }

    partial void OnIsBilingualChanged(bool value) =>
        AppSettings.PlayNative = value;

    partial void OnFontSizeChanged(string? value)
    {
        // Stores, then applies; ApplyFontSize maps null or unknown values to 18.
        AppSettings.FontSize = value;
        ApplyFontSize(value);
    }

    partial void OnReadingModeChanged(string? value)
    {
        AppSettings.ReadingMode = value;
        ApplyReadingMode(value);
    }

    partial void OnTwoPanesModeChanged(bool value) =>
        AppSettings.TwoPanesMode = value;

    partial void OnAskForShareAfterRecordChanged(bool value) =>
        AppSettings.AskForShareAfterRecord = value;

    partial void OnMaskByGradeEnabledChanged(bool value) =>
        AppSettings.MaskByGradeEnabled = value;

    partial void OnGlobalColorChanged(bool value) =>
        AppSettings.GlobalColor = value;

    private void ApplyReadingMode(string mode)
    {
        // 1️⃣ 完全清掉舊 theme
        Microsoft.Maui.Controls.Application.Current.Resources.MergedDictionaries.Clear();

        // 2️⃣ 塞入新 theme
        Microsoft.Maui.Controls.Application.Current.Resources.MergedDictionaries.Add(
            mode == "Dark"
                ? new DarkTheme()
                : new LightTheme()
        );
    }
    private void ApplyFontSize(string size)
    {
        // Small gives 14, Large gives 22, and anything else (including "Middle" or null) gives 18.
        double newSize = size switch
        {
            "Small" => 14,
            "Large" => 22,
            _ => 18
        };

        // Replaces the DefaultFontSize application resource with the mapped size.
        Microsoft.Maui.Controls.Application.Current.Resources["DefaultFontSize"] = newSize;
    }


}
