/*
 * Stores the correlation ID in a static AsyncLocal, so every instance of this class reads and
 * writes the same value within one async flow. A new instance does not start empty.
 */
namespace Zalrator.Domain.Diagnostics
{
    /// <summary>保存目前請求鏈的 Correlation ID。</summary>
    public sealed class CorrelationContext : ICorrelationContext
    {
        // AsyncLocal：每個非同步執行流程各自保有自己的值，不同請求之間互不干擾
        private static readonly AsyncLocal<string?> _holder = new();
        public string? CorrelationId
        {
            get => _holder.Value;
            set => _holder.Value = value;
        }
    }
}
