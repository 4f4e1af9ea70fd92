/*
 * Opens billing in an in-app web view with the user already signed in. It asks the auth API for a
 * single sign-on ticket and builds a web login URL carrying that ticket and a return path to the
 * billing page. It then exposes the URL and a visibility flag for the view, and records a pricing
 * analytics event.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Infrastructure;
using RenraVel.Services.Api;
using System;
using System.Text.Json;
using System.Threading.Tasks;

namespace RenraVel.ViewModels;

public partial class SubscriptionViewModel : ObservableObject
{
    private readonly IAnalyticsService _analytics;
    private readonly AuthApiClient _authApi;

    [ObservableProperty]
    bool? isWebVisible;

    [ObservableProperty]
    string? subscriptionWebUrl;


    public SubscriptionViewModel(
        IAnalyticsService analytics,
        AuthApiClient authApi)
    {
        _analytics = analytics;
        _authApi = authApi;
    }

    [RelayCommand]
    public async Task OpenBillingInWebAsync()
    {
        var result = await _authApi.CreateSsoTicketAsync();

        // On failure nothing changes: no URL, no visibility and no analytics event.
        if (!result.Success || result.Data == null)
            return;

        var ticket = result.Data.Ticket;

        // The ticket is escaped for the query string. returnUrl is already percent-encoded
        // ("/Billing"), and WebBaseUrl is joined with no separator, so it must end in a slash.
        var url =
            $"{AppSettings.WebBaseUrl}Account/SsoLogin?ticket={Uri.EscapeDataString(ticket)}&returnUrl=%2FBilling";

        // The URL is set before visibility so the web view has its address when it appears.
        SubscriptionWebUrl = url;
        IsWebVisible = true;
        _analytics.TrackGoPricing();
    }
}
