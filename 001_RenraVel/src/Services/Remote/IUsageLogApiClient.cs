/*
 * Sends one AiDirectUsageLogDto entry to the server and returns a ServiceResult carrying a success
 * flag.
 */
using Zalrator.Contracts.Shared;
using System.Threading;
using System.Threading.Tasks;

namespace RenraVel.Services.Remote
{
    public interface IUsageLogApiClient
    {
        Task<ServiceResult<bool>> ReportAsync(AiDirectUsageLogDto dto, CancellationToken ct = default);
    }
}
