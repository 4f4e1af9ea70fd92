/*
 * Holds the process-wide campaign context, which starts with every field "unknown"; passing null
 * resets it to a new default instead of storing null.
 */
namespace RenraVel.Infrastructure;

public static class AppState
{
    public static CampaignContext CampaignContext { get; private set; } = new CampaignContext();

    public static void SetCampaignContext(CampaignContext ctx)
    {

        CampaignContext = ctx ?? new CampaignContext();
    }
}
