/*
 * Shows an exam review bound to the injected ExamReviewPageViewModel, and empties the media
 * container's source each time the page disappears.
 */
using CommunityToolkit.Maui.Core;
using CommunityToolkit.Maui.Views;
using Zalrator.Domain.Entities;
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services;
using RenraVel.Services.Sync;
using RenraVel.ViewModels;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Maui.Graphics.Platform;
using System.ComponentModel;
using System.Reflection.Metadata;

namespace RenraVel;

public partial class ExamReviewPage : ContentPage, INotifyPropertyChanged
{
    #region Fields
    private readonly ExamReviewPageViewModel ExamReviewPageViewModel;
    #endregion

    #region BindableProperties

    #endregion

    #region Constructors
    public ExamReviewPage(ExamReviewPageViewModel ExamReviewPageViewModel)
    {
        InitializeComponent();
        BindingContext = ExamReviewPageViewModel;
    
        
    }
    #endregion

    #region Events
    protected override void OnAppearing()
    {
        base.OnAppearing();
    
    }

    protected override void OnDisappearing()
    {
        // The source is cleared before the base call, and this page does not set it again when it
        // reappears.
        MediaContainer.Source = null;
        base.OnDisappearing();

    }

    #endregion

}
