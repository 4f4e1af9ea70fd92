/*
 * Holds the persona, topic and campaign id, each "unknown" until set.
 */
namespace RenraVel.Infrastructure
{
    public class CampaignContext
    {
        public string Persona { get; set; } = "unknown";
        public string Topic { get; set; } = "unknown";
        public string CampaignId { get; set; } = "unknown";
    }
}
