/*
 * Searches lessons from a request DTO, returning a list of result DTOs.
 */
using Zalrator.Contracts.Shared;

namespace Zalrator.Application.Services;

public interface ILessonSearchService
{
    Task<List<LessonSearchResultDto>> SearchAsync(LessonSearchRequestDto request, CancellationToken ct = default);
}
