/*
 * Holds AI defaults: a provider name, a model name and a global AiChannel, which starts at that
 * enum's default value.
 */
using Zalrator.Domain.ValueObjects;

namespace Zalrator.Domain.ValueObjects
{
    public sealed class AiOptions
    {
        // ✅ 默認 Provider（可省略）
        public string Provider { get; set; } = "OpenAI";

        // ✅ 默認模型
        public string Model { get; set; } = "gpt-4o-mini";

        // ✅ 全局預設渠道
        public AiChannel DefaultChannel { get; set; }

    }
}
