/*
 * TrackEventRequest keeps event parameters as raw JsonElement values, while AnalyticsEventDto
 * holds them as plain objects behind init-only properties.
 */
using System.Text.Json;

namespace Zalrator.Contracts.Shared;

public sealed class AnalyticsEventDto
{
    public string EventName { get; init; } = default!;
    public IReadOnlyDictionary<string, object?>? Parameters { get; init; }
    public DeviceDto Device { get; init; } = default!;
    public string? UserId { get; init; }

    /// <summary>
    /// Defaults to "App" here, but the request's Source defaults to an empty string.
    /// </summary>
    public string Source { get; init; } = "App";
}

public sealed class TrackEventRequest
{
    public string EventName { get; set; } = "";
    public Dictionary<string, JsonElement>? Parameters { get; set; }
    public string Source { get; set; } = "";
    /// <summary>
    /// Init-only, and null unless an initializer supplies it.
    /// </summary>
    public DeviceDto Device { get; init; } = default!;
}

public sealed record TrackEventResponse(bool Ok);
