/*
 * Lets the user edit the ownership record of one catalog entry. The page binds to
 * CheckItemTableViewModel, which loads the entry and its ownership, and filter chip toggles are
 * forwarded to it to build the selected list. The shared _hasLoaded flag lets whichever of
 * OnAppearing or OnNavigatedTo runs first start loading, and OnDisappearing clears it so the next
 * visit loads again. Saving reads the ownership fresh from the sync service and writes the
 * selected options, coin radio and clamped rate into it. It then upserts and syncs the ownership,
 * syncs the catalog entry, raises Closed and navigates back.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;
using RenraVel.Data;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services.Sync;
using RenraVel.ViewModels;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Controls.PlatformConfiguration;
using System;
using System.Linq;
using Microsoft.Maui.Graphics;
using System.Threading.Tasks;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Controls.PlatformConfiguration.AndroidSpecific;

namespace RenraVel;
 
[QueryProperty(nameof(CatalogId), "catalogId")]
public partial class CheckItemTablePage : ContentPage
{
    #region Fields
    public event EventHandler Closed;
    private bool _hasLoaded = false;
    private readonly CheckItemTableViewModel _vm;
        private readonly ICatalogSyncService _syncService;
        private readonly AuthHelper _authHelper;
    private readonly IStringLocalizer _loc;

    #endregion
    /// <summary>
    /// Reads through to the view model, so it is null until LoadAsync has found an entry.
    /// </summary>
    CatalogItem _catalogItem => _vm.CatalogItem;

    /// <summary>The catalog entry to open, as <c>CheckItemTablePage?catalogId=…</c>.</summary>
    public string CatalogId { set => _vm.SelectedCatalogId = Guid.Parse(value); }
        #region Constructors
        public CheckItemTablePage(ICatalogSyncService syncService,
            AuthHelper authHelper,  CheckItemTableViewModel vm
             , IStringLocalizer<Resources.Strings.AppResources> loc)
        {
            InitializeComponent();
            BindingContext = vm;
            _syncService = syncService;
            _authHelper = authHelper;
            _vm = vm;
            _loc = loc;
        SaveButton.Text = LocalizationHelpers.GetText("Save"); 

    }
        private void FlexLayout_SizeChanged(object? sender, EventArgs e)
    {
    }


        #endregion

        #region Events
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Loads on the UI thread once per appearance, so the page can show before data
            // arrives; property changes then come from the UI thread.
            if (_hasLoaded)
                return;
            _hasLoaded = true;
            await _vm.LoadAsync();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            _hasLoaded = false;

        }

        /// <summary>
        /// Loads only if OnAppearing has not already started a load, so LoadAsync does not run
        /// twice concurrently.
        /// </summary>
        protected override async void OnNavigatedTo(NavigatedToEventArgs args)
        {
            base.OnNavigatedTo(args);
            if (_hasLoaded)
                return;
            _hasLoaded = true;
            await _vm.LoadAsync();
        }
        private void OnToggle(object sender, EventArgs e)
        {
            if (sender is FilterChip chip)
            {
                // Passes the chip's own selection state, so the view model adds its text to
                // SelectedPos or removes it.
                _vm.ToggleMeaning((FilterChip)chip, chip.IsSelected);
            }
        }
        private async void LoadedButton_Clicked(object sender, EventArgs e)
        {
            // Reloads every time, ignoring _hasLoaded.
            await _vm.LoadAsync();
        }
   
        #endregion

    private async void SaveButton_Clicked(object sender, EventArgs e)
    {
        try
            {
            
            // Uses the catalog entry the view model loaded, which must carry an OwnershipId.
            var ownershipItem =
                (await _syncService.GetOwnershipWithIndexAsync(_catalogItem.OwnershipId.Value)).Ownership;
           
            if (ownershipItem == null)
            {
                LogHelper.Error("error to get ownershipItem, _ = null");
                return;
            }

            // The options are stored as one string, so SelectedPos ["n","v"] becomes "n;v". An
            // empty selection gives "" and stops the save with an alert.
            string choices = string.Join(";", _vm.SelectedPos);
            if (string.IsNullOrWhiteSpace(choices))
                {
                    await DisplayAlertAsync("Error", "At least one option needs to be selected", "OK");
                    return;
                }
            // Radio index 0 to 4 maps to 1 to 5, so index 2 stores 3. Any other index stores 0.
            ownershipItem.ChoiceCoinBias = _vm.SelectedCoinRaido switch
            {
                0 => 1,
                1 => 2,
                2 => 3,
                3 => 4,
                4 => 5,
                _ => 0
            };
            ownershipItem.Choice = choices;
                var rateValue = _vm.Rate ?? 0;
                // Clamps the rate into 1 to 5: a null or 0 rate saves 1, 7 saves 5, and 3 stays 3.
                ownershipItem.Rate = rateValue <= 0 ? 1
                                : rateValue >= 5 ? 5
                                : rateValue;              // 1–5 內就用原值
                ownershipItem.LastChangedAt = DateTimeOffset.UtcNow;
            ownershipItem.UpdatedAt = DateTimeOffset.UtcNow;


            // The steps run in order: local upsert, ownership sync, then catalog entry sync.
            // Closed is raised only after all three finish.
            await _syncService.UpsertOwnershipAsync(ownershipItem);
                await _syncService.SyncOwnershipAsync(ownershipItem);
                
                await _syncService.SaveAndSyncCatalogItemAsync(_catalogItem);
               OnClosed();
                await DisplayAlertAsync("Message", "Selected successfully", "Ok");
                await Shell.Current.GoToAsync("..");

             

        }
            catch (Microsoft.EntityFrameworkCore.DbUpdateException dbEx)
            {
                // Only database update failures are caught here. They are logged, and the page
                // stays open without an alert.
                LogHelper.Info(dbEx.Message);
        }
    }

        #region Misc
        protected virtual void OnClosed()
        {
            // Subscribers are notified before the success alert and the back navigation.
            Closed?.Invoke(this, EventArgs.Empty);
        }
      


        #endregion
    }
