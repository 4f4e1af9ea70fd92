/*
 * Contract that CorrelationContext implements; there, CorrelationId reads null until a value is
 * set.
 */
namespace Zalrator.Domain.Diagnostics
{
    /// <summary>請求關聯 ID 的存取介面</summary>
    public interface ICorrelationContext
    {
        string? CorrelationId { get; set; }
    }
}
