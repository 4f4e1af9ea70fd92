/*
 * Builds a CampaignContext from a URI's query string, reading campaign_id, persona and topic first
 * and falling back to utm_campaign, utm_content and utm_term. A null URI, an empty query or a
 * missing key leaves "unknown".
 */
using System;
using System.Web;

namespace RenraVel.Infrastructure;

public static class CampaignContextParser
{
    public static CampaignContext FromUri(System.Uri uri)
    {
        var ctx = new CampaignContext();


        if (uri == null)
            return ctx;

        // Campaign parameters are read from the query string
        var query = uri.Query; // "?utm_source=email&utm_campaign=x..."
        if (string.IsNullOrWhiteSpace(query))
            return ctx;

        var parsed = HttpUtility.ParseQueryString(query);
        // For "?utm_campaign=spring&topic=verbs" this gives CampaignId "spring", Persona "unknown"
        // and Topic "verbs".
        ctx.CampaignId = parsed["campaign_id"] ?? parsed["utm_campaign"] ?? "unknown";
        ctx.Persona = parsed["persona"] ?? parsed["utm_content"] ?? "unknown";
        ctx.Topic = parsed["topic"] ?? parsed["utm_term"] ?? "unknown";

        return ctx;
    }
}
