/*
 * Backs a screen where the user manages the languages they are learning. RefreshAsync loads the
 * user's stored target languages and the full pickable list, then relabels the user's rows with
 * names from that list. Adding and removing first write the IsTarget flag through the repository
 * via SetTargetAsync, then change MyLanguages. Selecting a language stores its code in
 * AppSettings.LangTarget and then navigates based on whether the user has any native languages.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Application.Models;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using System.Collections.ObjectModel;
using System.Windows.Input;

public partial class TargetLanguageListViewModel : ObservableObject
{
    private readonly IUserLanguageRepository _repo;
    private readonly LanguageService _languageService;

    /// All target languages the user has selected.
    public ObservableCollection<LanguageItem> MyLanguages { get; } = new();

    /// All target languages offered in the "Add language" picker.
    public ObservableCollection<LanguageItem> AvailableLanguages { get; } = new();

    private bool _isBusy;
    /// <summary>
    /// Raises change notification on every set, even when the value is unchanged.
    /// </summary>
    public bool IsBusy
    {
        get => _isBusy;
        set { _isBusy = value; OnPropertyChanged(); }
    }

    public ICommand RefreshCommand { get; }
    public ICommand AddCommand { get; }
    public ICommand RemoveCommand { get; }
    public ICommand SelectLanguageCommand { get; }

    public TargetLanguageListViewModel(IUserLanguageRepository repo, LanguageService languageService)
    {
        _repo = repo;
        _languageService = languageService;

        RefreshCommand = new Command(async () => await RefreshAsync());
        AddCommand = new Command<LanguageItem>(async opt => await AddAsync(opt));
        RemoveCommand = new Command<LanguageItem>(async row => await RemoveAsync(row));
        SelectLanguageCommand = new Command<LanguageItem>(async item => await SelectAsync(item));
    }

    public async Task RefreshAsync()
    {
        // A refresh requested while one is running is dropped, not queued. The finally block
        // clears the flag even if a load throws.
        if (IsBusy) return;
        IsBusy = true;

        try
        {
            MyLanguages.Clear();
            AvailableLanguages.Clear();

            // Names come in AppLanguage when it is set, otherwise in the current target language's
            // code.
            string displayCode = !string.IsNullOrWhiteSpace(AppSettings.AppLanguage) ? AppSettings.AppLanguage:AppSettings.LangTarget;

            var myLanguages = await _repo.GetMyTargetsAsync(UserSession.Instance.UserId, true);
            foreach (var lang in myLanguages)
                MyLanguages.Add(new LanguageItem { Code = lang.Language, Display = lang.Language });

            var all = await _languageService.GetTargetLanguagesAsync(displayCode);
            foreach (var lang in all)
                AvailableLanguages.Add(new LanguageItem { Code = lang.Code, Display =lang.Display});

            // Display in the currently-active UI language
            var displayNames = AvailableLanguages.ToDictionary(x => x.Code, x => x.Display);
            // ToDictionary throws on a duplicate Code in AvailableLanguages. Rows whose code is
            // not offered keep the code as their Display.
            foreach (var row in MyLanguages)
                if (displayNames.TryGetValue(row.Code, out var dn)) row.Display = dn;

            // Force ObservableCollection notifyPropertyChanged to update the UI
            if (MyLanguages.Count > 0)
            {
                var copy = MyLanguages.ToList();
                MyLanguages.Clear();
                foreach (var item in copy) MyLanguages.Add(item);
            }
        }
        finally { IsBusy = false; }
    }

    private async Task AddAsync(LanguageItem opt)
    {
        // Null input and codes already listed are ignored, so a repeated pick makes no repository
        // write.
        if (opt is null || MyLanguages.Any(x => x.Code == opt.Code)) return;
        await SetTargetAsync(opt.Code, true);
        // The row is inserted only after the upsert completes, so a failing write leaves the list
        // unchanged.
        MyLanguages.Insert(0, new LanguageItem { Code = opt.Code, Display = opt.Display});
    }

    public async Task SetTargetAsync(string languageCode, bool value)
    {
        string uId = UserSession.Instance.UserId;
        // An existing row keeps its other fields and only IsTarget changes. A missing row is
        // created active, so removing a never-stored code still saves a row with IsTarget false.
        UserLanguage nl = await _repo.FindAsync(uId, languageCode) ?? new UserLanguage { UserId = uId, Language = languageCode, IsActive = true };
        nl.IsTarget = value;
        await _repo.UpsertAsync(nl);
    }

    

    private async Task RemoveAsync(LanguageItem item)
    {
        if (item is null) return;
        await SetTargetAsync(item.Code, false);

        // Matches by Code rather than by reference, so a different instance with the same code
        // still removes the listed row.
        var existing = MyLanguages.FirstOrDefault(x => x.Code == item.Code);
        if (existing is not null) MyLanguages.Remove(existing);
    }


    private async Task SelectAsync(LanguageItem item)
    {
        if (item is null) return;
        AppSettings.LangTarget = item.Code;
        await CheckNativeLanguages();
    }

    public async Task CheckNativeLanguages()
    {
        var natives = await _repo.GetMyNativesAsync(UserSession.Instance.UserId, true);

        // With no native languages the user is sent to pick one; otherwise "///" navigates to the
        // absolute mylibrary route.
        if (natives.Count == 0)
            await Shell.Current.GoToAsync("/NativeLanguageListPage");
        else
            await Shell.Current.GoToAsync("///mylibrary");
    }
}
