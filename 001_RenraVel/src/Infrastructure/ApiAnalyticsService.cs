/*
 * Builds an analytics event from an event name and optional parameters, adds the launch campaign
 * fields, the device, the signed-in user id and the fixed source "App", then starts a
 * fire-and-forget send. The named Track* helpers are thin wrappers that pass a fixed event name
 * and, for sign-up and login, the sign-in method.
 */
using RenraVel.Helpers;
using RenraVel.Models;
using Zalrator.Contracts.Shared;
using System.Collections.Generic;

namespace RenraVel.Infrastructure;

/// <summary>
/// Sends each event through IAnalyticsApiClient without waiting for it; a failed send is logged
/// and never reaches the caller. The campaign the app was opened from (AppState) goes with every
/// event.
/// </summary>
public sealed class ApiAnalyticsService : IAnalyticsService
{
    private readonly IAnalyticsApiClient _api;

    public ApiAnalyticsService(IAnalyticsApiClient api)
    {
        _api = api;
    }

    public void Track(string eventName, IReadOnlyDictionary<string, object?>? parameters = null)
    {
        // Copied into a fresh dictionary so the caller's map is never modified; the campaign keys
        // written below replace any caller entries named campaign_id, persona or topic.
        var all = new Dictionary<string, object?>();
        if (parameters != null)
        {
            foreach (var (key, value) in parameters)
                all[key] = value;
        }

        var campaign = AppState.CampaignContext;
        all["campaign_id"] = campaign.CampaignId;
        all["persona"] = campaign.Persona;
        all["topic"] = campaign.Topic;

        var dto = new AnalyticsEventDto
        {
            EventName = eventName,
            Parameters = all,
            Device = DeviceHelper.GetDeviceDto(),
            UserId = UserSession.Instance.UserId,
            Source = "App"
        };

        // The task is discarded, so Track returns before the request finishes and events may be
        // delivered out of order.
        _ = SendAsync(dto);
    }

    public void TrackSignUpStart(string method)
        => Track("sign_up_start", new Dictionary<string, object?> { ["method"] = method });

    public void TrackSignUpComplete(string method)
        => Track("sign_up_complete", new Dictionary<string, object?> { ["method"] = method });

    public void TrackLogin(string method)
        => Track("login", new Dictionary<string, object?> { ["method"] = method });

    public void TrackInvitationOpen()
        => Track("invitation_open");

    public void TrackGoPricing()
        => Track("go_pricing");

    private async Task SendAsync(AnalyticsEventDto dto)
    {
        try
        {
            var result = await _api.TrackAsync(dto);
            if (!result.Success)
                LogHelper.Warn($"Analytics '{dto.EventName}' not recorded: {result.Code} {result.Message}");
        }
        catch (Exception ex)
        {
            LogHelper.Warn($"Analytics '{dto.EventName}' not sent: {ex.Message}");
        }
    }
}
