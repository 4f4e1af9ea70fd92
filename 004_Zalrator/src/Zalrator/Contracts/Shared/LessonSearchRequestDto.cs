/*
 * Mutable lesson search request; only Page and PageSize have defaults, and the other fields stay
 * null when omitted.
 */
namespace Zalrator.Contracts.Shared;

public class LessonSearchRequestDto
{
    public string? Query { get; set; }
    public string? LangTarget { get; set; }            // 대상언어 (선택)
    public string? LangNative { get; set; }            // 모국어 (선택)
    public int Page { get; set; } = 1;                 // 1..n
    public int PageSize { get; set; } = 20;
}
