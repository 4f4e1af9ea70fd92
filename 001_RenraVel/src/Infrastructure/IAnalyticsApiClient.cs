/*
 * Contract that sends one analytics event DTO and returns a ServiceResult-wrapped
 * TrackEventResponse, with a cancellation token.
 */
using Zalrator.Contracts.Shared;
using System.Threading;
using System.Threading.Tasks;


namespace RenraVel.Infrastructure;

public interface IAnalyticsApiClient
{
    Task<ServiceResult<TrackEventResponse>> TrackAsync(AnalyticsEventDto req, CancellationToken ct = default);
}
