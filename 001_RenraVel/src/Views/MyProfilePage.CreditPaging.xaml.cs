/*
 * Pages through the user's credit history by moving a shared 1-based page counter within 1 and the
 * known page total, then reloading the shown page.
 */
using System.Runtime.CompilerServices;
using Microsoft.CognitiveServices.Speech;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Google.Cloud.TextToSpeech.V1;
using System.Text.Json;
using AngleSharp.Dom;
using Zalrator.Application.ReadingMode;
using Zalrator.Application.TabManagement;
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Chat;
using Zalrator.Domain.Common;
using Zalrator.Domain.Grading;
using Zalrator.Domain.Kb;
using Zalrator.Domain.LanguageModel;
using Zalrator.Domain.Translation;
using RenraVel.Services.Stories;
using RenraVel.ViewModels;
using RenraVel.Services.Audio;
using Microsoft.Maui.Layouts;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Platform;
using Microsoft.Extensions.Configuration;
using Zalrator.Domain.Courses;
using Zalrator.Domain.Srs;
using Plugin.Maui.Audio;
using Zalrator.Contracts.Kb;
using Microsoft.Maui.Devices;
using RenraVel.Views.Library;
using RenraVel.Services;
using CommunityToolkit.Maui.Markup;
using Zalrator.Application.Payments;
using Microsoft.Maui.Controls.Shapes;

namespace RenraVel.Views;

/// <summary>
/// Page displaying the logged-in user's profile information including credits.
/// </summary>
public partial class MyProfilePage : ContentPage
{
    /// <summary>
    /// Steps back one page; on the first page the click does nothing, so the counter never drops
    /// below 1.
    /// </summary>
    private async void OnHistoryPrevClicked(object? sender, EventArgs e)
    {
        if (_credit_page > 1)
        {
            _credit_page--;
            // The reload runs only when the counter actually moved, after it was changed.
            await LoadCreditHistoryPageAsync();
        }
    }

    private async void OnHistoryNextClicked(object? sender, EventArgs e)
    {
        // Advances only while pages remain, so at page 3 of 3, or with a total of 0, the click
        // changes nothing.
        if (_credit_page < _credit_total_pages)
        {
            _credit_page++;
            await LoadCreditHistoryPageAsync();
        }
    }
}
