/*
 * Backs the native-language editor: RefreshAsync rebuilds MyLanguages from the user's stored
 * native rows and AvailableLanguages from the language service, then copies catalog display names
 * onto the user's entries. The add and remove commands persist the IsNative flag through
 * SetNativeAsync before touching MyLanguages, so the list changes only after the repository write
 * returns. SelectLanguageCommand stores a chosen code as the native-language setting and returns
 * to the library.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Interfaces;
using Zalrator.Application.Models;
using RenraVel.Helpers;
using RenraVel.Models;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Options;

public class NativeLanguageListViewModel
    : ObservableObject
{
    private readonly IUserLanguageRepository _repo;
    private readonly RenraVel.Services.LanguageService _languageService;

    public ObservableCollection<LanguageItem> MyLanguages { get; } = new();
    public ObservableCollection<LanguageItem> AvailableLanguages { get; } = new();
    private bool _isBusy;

    public bool IsBusy
    {
        get => _isBusy;
        set
        {
            _isBusy = value;
            OnPropertyChanged(nameof(IsBusy));
        }
    }
    
    public ICommand RefreshCommand { get; }
    public ICommand AddCommand { get; }
    public ICommand RemoveCommand { get; }

    public NativeLanguageListViewModel(
        IUserLanguageRepository repo,
        RenraVel.Services.LanguageService languageService)
    {
        _repo = repo;
        _languageService = languageService;
        RefreshCommand = new Command(async () => await RefreshAsync());
        AddCommand = new Command<LanguageItem>(
            async (item) => await AddAsync(item)
        );
        RemoveCommand = new Command<LanguageItem>(
            async (item) => await RemoveAsync(item)
        );
    }

    public async Task RefreshAsync()
    {
        if(IsBusy)
        {
            return;
        }

        IsBusy = true;

        try
        {
            MyLanguages.Clear();

            AvailableLanguages.Clear();
            
            // Catalog names are requested in the app language when one is saved, otherwise in the
            // target-language setting.
            var displayCode = !string.IsNullOrWhiteSpace(AppSettings.AppLanguage) 
                ? AppSettings.AppLanguage 
                : AppSettings.LangTarget;

            // Stored rows carry only a code, so Display starts as the code and is replaced below
            // when the catalog knows it.
            var mine = await _repo.GetMyNativesAsync(UserSession.Instance.UserId, true);
            foreach (var my in mine)
            {
                MyLanguages.Add(new LanguageItem
                {
                    Code = my.Language,
                    Display = my.Language
                });

            }

            var nativeLanguages = await _languageService.GetNativeLanguagesAsync(displayCode);
            foreach (var lang in nativeLanguages)
            {
                AvailableLanguages.Add(new LanguageItem
                {
                    Code = lang.Code,
                    Display = lang.Display
                });
            }

            // ToDictionary throws if the catalog returns the same code twice. A code missing from
            // the catalog keeps its raw code as display text, e.g. a stored xx stays shown as xx.
            var dict = AvailableLanguages.ToDictionary(x => x.Code, x => x.Display);
            foreach (var my in MyLanguages)
            {
                if(dict.TryGetValue(my.Code, out var display))
                {
                    my.Display = display;
                }
            }

            // The same items are cleared and re-added so the collection raises reset and add
            // notifications after their Display values have changed.
            if (MyLanguages.Count > 0)
            {
                var tempList = MyLanguages.ToList();
                MyLanguages.Clear();
                foreach (var item in tempList) 
                {
                    MyLanguages.Add(item);
                }
            }
        }
        finally
        {
            IsBusy = false;
        }
    }

    private async Task AddAsync(LanguageItem opt)
    {
        if(opt is null)
        {
            return;
        }

        // A code already in MyLanguages is ignored and nothing is written.
        if (MyLanguages.Any(x => x.Code == opt.Code))
        {
            return;
        }
        
        await SetNativeAsync(opt.Code, true);
        MyLanguages.Insert(0, new LanguageItem
        {
            Code = opt.Code, 
            Display = opt.Display
        });
    }

    private async Task RemoveAsync(LanguageItem item)
    {
        if(item is null)
        {
            return;
        }

        // The repository write happens first; if it throws, the item stays in the list.
        await SetNativeAsync(item.Code, false);
        var lang = MyLanguages.FirstOrDefault(x => x.Code == item.Code);
        if(lang is not null)
        {
            MyLanguages.Remove(lang);
        }
    }

    public async Task SetNativeAsync(string languageCode, bool value)
    {
        var userId = UserSession.Instance.UserId;
        
        // An existing row keeps its other fields and only IsNative changes; a missing row is
        // created active, so removing an unknown code still upserts a row with IsNative false.
        var exists = await _repo.FindAsync(userId, languageCode);
        if(exists is null)
        {
            exists = new UserLanguage
            { 
                UserId = userId, 
                Language = languageCode, 
                IsActive = true 
            };
        }
        exists.IsNative = value;
        await _repo.UpsertAsync(exists);
    }

    /// <summary>
    /// The getter builds a new command each time it is read; the chosen code goes to the
    /// native-language setting, not to the repository rows.
    /// </summary>
    public ICommand SelectLanguageCommand => new Command<LanguageItem>(async item =>
    {
        if (item is null) {return;}
        AppSettings.LangNative = item.Code;
        await Shell.Current.GoToAsync("///mylibrary");
    });
}
