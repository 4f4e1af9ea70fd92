using Zalrator.Domain.Entities;
using Zalrator.Domain.Enums;
using RenraVel.Data;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services;
using RenraVel.Services.Sync;
using RenraVel.ViewModels;
using Microsoft.EntityFrameworkCore;
#if WINDOWS
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Controls;
using MauiFrame = Microsoft.Maui.Controls.Frame;
#endif
using RenraVel.Infrastructure;
using RenraVel.Resources.Strings;
using Microsoft.Extensions.Caching.Memory;

namespace RenraVel;

public partial class HistoryPage : ContentPage
{
    #region Fields
    private readonly HistoryPageViewModel _vm;
    #endregion

    #region Constructors
    public HistoryPage(ISyncService syncService,
        IUserSpeakingLearningInfoServices api,
        AuthHelper authHelper, IGlobalErrorHub errors
        , IMemoryCache cache, IAudioService _playback, 
        ISyncQueueRepository _offlineCountService, HistoryPageViewModel vm)
    {
        InitializeComponent();

        _vm = vm;
      
        BindingContext = _vm;
      
    }

    #endregion

    #region Events

 
    protected override async void OnAppearing()
    {
        base.OnAppearing();

        await _vm.LoadAsync();
        UpdateColumnWidths();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();

        FlashCardContainer.Source = null;
        AudioContainer.Source = null;


    }


    #endregion
    #region Event
    private void DataGrid_SizeChanged(object? sender, EventArgs e)
    {
        UpdateColumnWidths();
    }
    private void UpdateColumnWidths()
    {
    }
    #endregion


}
