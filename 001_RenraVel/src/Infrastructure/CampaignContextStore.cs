/*
 * Stores the campaign context as JSON under one Preferences key. Loading returns null for a
 * missing, blank or unparsable entry, and on success it also puts the context into AppState.
 * Saving leaves AppState unchanged, and clearing removes the key and resets AppState to defaults.
 * All three methods run synchronously and return completed tasks.
 */
using System.Collections.Generic;
using System.Text.Json;
using System.Threading.Tasks;


namespace RenraVel.Infrastructure;

public static class CampaignContextStore
{
    private const string Key = "campaign_context_json";

    public static Task SaveAsync(CampaignContext ctx)
    {
        var json = JsonSerializer.Serialize(ctx);
        Preferences.Set(Key, json);
        return Task.CompletedTask;
    }

    public static Task<CampaignContext?> TryLoadAsync()
    {


        var json = Preferences.Get(Key, "");
        if (string.IsNullOrWhiteSpace(json))
            return Task.FromResult<CampaignContext?>(null);

        try
        {
            var ctx = JsonSerializer.Deserialize<CampaignContext>(json);
            if (ctx != null)
                AppState.SetCampaignContext(ctx);

            return Task.FromResult<CampaignContext?>(ctx);
        }
        catch
        {
            return Task.FromResult<CampaignContext?>(null);
        }
    }

    public static Task ClearAsync()
    {
        Preferences.Remove(Key);
        AppState.SetCampaignContext(new CampaignContext()); // reset 
        return Task.CompletedTask;
    }
}
