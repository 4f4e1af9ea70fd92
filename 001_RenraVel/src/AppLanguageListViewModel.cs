/*
 * Backs the app-language picker: RefreshAsync fills AvailableLanguages from the language service
 * and mirrors the chosen display code into the observable AppLanguage. That code comes from the
 * saved setting, else the device UI culture, else a fixed fallback. Choosing an item through
 * SelectLanguageCommand writes its code to AppSettings, then routes the user by whether they
 * already have target languages. IsBusy is the only guard against overlapping refreshes.
 */
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using RenraVel.Helpers;
using RenraVel.Models;
using Microsoft.Maui.Controls;
using Zalrator.Application.Helpers;
using Zalrator.Application.Models;

public partial class AppLanguageListViewModel
    : ObservableObject
{
    private readonly IUserLanguageRepository _repo;
    private readonly RenraVel.Services.LanguageService _languageService;
    /// <summary>
    /// The toolkit source generator turns this field into an AppLanguage property that raises
    /// change notifications; the constructor seeds it from the saved setting.
    /// </summary>
    [ObservableProperty]
    private string appLanguage;
    public ObservableCollection<LanguageItem> AvailableLanguages { get; } = new();
    private bool _isBusy;
    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged();
        }
    }
    public ICommand RefreshCommand { get; }
    public ICommand AddCommand { get; }
    public ICommand RemoveCommand { get; }

    public AppLanguageListViewModel(
        IUserLanguageRepository repo,
        RenraVel.Services.LanguageService languageService)
    {
        _repo = repo;
        _languageService = languageService;

        RefreshCommand = new Command(async () => await RefreshAsync());
        SelectLanguageCommand = 
            new Command<LanguageItem>(async item => await SelectAsync(item));
        
        AppLanguage = AppSettings.AppLanguage;
    }

    public async Task RefreshAsync()
    {
        // A refresh that is already running makes this call return at once, so repeated refresh
        // requests do not clear the list while it is being filled.
        if(IsBusy)
        {
            return;
        }

        IsBusy = true;
        
        try
        {
            AvailableLanguages.Clear();

            var displayCode = CultureInfo.InstalledUICulture.Name;
            if(displayCode.StartsWith("zh"))
            {
                displayCode = LangHelper.CheckZh(displayCode, "zh-TW");
            }

            // Precedence, traced: a device culture of en-US with no saved setting gives en-US; a
            // saved ja overrides either; an empty culture name with no setting falls back to
            // zh-TW.
            if(!string.IsNullOrWhiteSpace(AppSettings.AppLanguage))
            {
                displayCode = AppSettings.AppLanguage;
            }

            if(string.IsNullOrEmpty(displayCode))
            {
                displayCode = "zh-TW";
            }
            
            var languages = await _languageService.GetAppLanguagesAsync(displayCode);
            
            foreach (var lang in languages)
            {
                AvailableLanguages.Add(new LanguageItem
                {
                    Code = lang.Code,
                    Display = lang.Display
                });
            }
            
            // Assigned only after the list is rebuilt; an exception from the service skips this
            // line and leaves AppLanguage unchanged.
            AppLanguage = displayCode;
        }
        finally
        {
            IsBusy = false;
        }
    }

    public ICommand SelectLanguageCommand { get; }

    private async Task SelectAsync(LanguageItem item)
    {
        if(item is null)
        {
            return;
        }

        AppSettings.AppLanguage = item.Code;
        await CheckTargetLanguages();
    }

    public async Task CheckTargetLanguages()
    {
        var useSession = UserSession.Instance;
        var langs = await _repo.GetMyTargetsAsync(useSession.UserId, true);
        // With no target languages the user is pushed onto the target picker; otherwise the
        // absolute ///mylibrary route replaces the navigation stack.
        if(langs.Count == 0)
        {
            await Shell.Current.GoToAsync("/TargetLanguageListPage");
        }
        else
        {
            await Shell.Current.GoToAsync("///mylibrary");
        }
    }
}
