/*
 * Holds the state that the check item page edits: the catalog entry, the part-of-speech values it
 * offers and the subset selected, the coin radio index and the rate. LoadAsync fills these from a
 * passed entry or from SelectedCatalogId, then reads the entry's ownership record to preset the
 * radio and the rate. ToggleMeaning keeps SelectedPos in step with chip toggles. The page reads
 * SelectedPos, SelectedCoinRaido, Rate and CatalogItem back when it saves.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Zalrator.Data;
using Zalrator.Domain.Entities;
using RenraVel.Data;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services;
using RenraVel.Services.Sync;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using System.Collections.ObjectModel;
using System.Diagnostics;

namespace RenraVel.ViewModels;

public partial class CheckItemTableViewModel : ObservableObject
{
    public readonly List<FilterChip> _originalMeanings = new();

    #region Fields

    private readonly ICatalogSyncService _syncService;
    private readonly AuthHelper _authHelper;
    private readonly ILogger<CheckItemTableViewModel> _logger;
    private readonly IStringLocalizer _loc;
    CatalogItem _catalogItem;

    /// <summary>The catalog entry LoadAsync loaded, which the page saves.</summary>
    public CatalogItem CatalogItem => _catalogItem;
    #endregion

    #region ObservableProperties

    [ObservableProperty] private ObservableCollection<string> _allMatchedCatalogPos = new();

    [ObservableProperty] private ObservableCollection<string> _selectedPos = new();
    /// <summary>
    /// These defaults stay in effect when LoadAsync finds no ownership record.
    /// </summary>
    [ObservableProperty] private int? _rate = 0;
    [ObservableProperty] private int selectedCoinRaido = 2;
    [ObservableProperty] private ObservableCollection<FilterChip> _filterMeanings;

    /// <summary>The catalog entry LoadAsync loads when it is given none.</summary>
    public Guid? SelectedCatalogId { get; set; }

    #endregion

    #region Constructor

    public CheckItemTableViewModel(ICatalogSyncService syncService,
        AuthHelper authHelper, ILogger<CheckItemTableViewModel> logger, IStringLocalizer<Resources.Strings.AppResources> loc)
    {

        _syncService = syncService;
        _authHelper = authHelper;
        _logger = logger;
        _loc = loc;
    }

    #endregion

    #region Methods
    public async Task LoadAsync(CatalogItem catalogItem=null)
    {

        if (catalogItem != null)
        {
           
            _catalogItem = catalogItem;
            // Every offered value starts selected, because SelectedPos is a copy of the full list.
            // New collection instances replace the old ones, which raises change notifications for
            // the bindings.
            AllMatchedCatalogPos = new ObservableCollection<string>(catalogItem.PosFilterValues);
            SelectedPos = new ObservableCollection<string>(AllMatchedCatalogPos);
        }
        else 
        {

            // SelectedCatalogId must have a value here, or .Value throws
            // InvalidOperationException. If the lookup returns no entries, _catalogItem keeps
            // whatever it held before.
            var catalogItems = await _syncService.GetCatalogItemAsync(SelectedCatalogId.Value);
            if (catalogItems.Count > 0)
            {
                _catalogItem = catalogItems.FirstOrDefault();
                AllMatchedCatalogPos = new ObservableCollection<string>(_catalogItem.PosFilterValues);
                SelectedPos = new ObservableCollection<string>(AllMatchedCatalogPos);
            }
        }
        
        // Needs an entry whose OwnershipId has a value. Only the first item of the result's third
        // element is used.
        var ownershipResult = await _syncService.GetOwnershipWithItemIndexAsync(_catalogItem.OwnershipId.Value);
        var ownershipItem = ownershipResult.Item3.FirstOrDefault();
        if (ownershipItem!=null)
        {
            var SelectedCoin = ownershipItem.EntryPricePoints;
            var SelectedRates = ownershipItem.Rate;
            // Points 1 to 5 become radio index 0 to 4, so 3 selects index 2. Any other value
            // selects index 0.
            switch (SelectedCoin)
            {
                case 1:
                    SelectedCoinRaido=0; break;
                case 2:SelectedCoinRaido = 1; break;
                case 3: SelectedCoinRaido = 2; break;
                case 4: SelectedCoinRaido = 3; break;
                case 5: SelectedCoinRaido = 4; break;
                default:
                    SelectedCoinRaido = 0;
                    break;
            }

            // Ratings 0 to 5 are copied as they are. Any other value leaves Rate unchanged.
            switch (SelectedRates)
            {
                  
                case 0:
                    Rate =0;
                    break;
                case 1:
                    Rate = 1; 
                    break;
                case 2:
                    Rate = 2; 
                    break;
                case 3:
                    Rate = 3; 
                    break;
                case 4:
                    Rate = 4; 
                    break;
                case 5:
                    Rate = 5; 
                    break;
                default:
                break;   
            }
        }
    }
    public void ToggleMeaning(FilterChip vm, bool isSelected)
    {
        // Only a chip found in _originalMeanings is applied. For any other chip, SelectedPos is
        // left as it was.
        var realIndex = _originalMeanings.IndexOf(vm);
        if (realIndex >= 0 && realIndex < _originalMeanings.Count)
        {
            var item = _originalMeanings[realIndex];
            item.IsSelected = isSelected;
           
            if (isSelected)
            {
                // The Contains checks keep SelectedPos free of duplicates and make repeated
                // toggles to the same state harmless.
                if (!SelectedPos.Contains(item.Text))
                    SelectedPos.Add(item.Text);
            }
            else
            {
                if (SelectedPos.Contains(item.Text))
                    SelectedPos.Remove(item.Text);
            }
        }

        Debug.WriteLine("Selected: " + string.Join(", ", SelectedPos));
    }
    #endregion
}
