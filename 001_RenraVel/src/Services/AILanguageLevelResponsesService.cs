/*
 * Asks the model for one language-level label for a text. The request uses a schema and prompts
 * built for the target language, and blank text returns an empty string without any request.
 * Before the runner is created, the shared AI channel setting is switched to the cloud provider
 * key.
 */
using Zalrator.Contracts.Shared;
using Zalrator.Domain.Services;
using Zalrator.Contracts.Helpers;
using RenraVel.Helpers;

namespace RenraVel.Services
{
    public sealed class AILanguageLevelResponsesService : IAILanguageLevelResponsesService
    {
        private readonly IAiResponsesRunnerFactory _factory;
        private readonly string? _defaultProvider;
        private readonly string? _defaultModel;

        public AILanguageLevelResponsesService(
         IAiResponsesRunnerFactory factory,
         string? defaultProvider = null,
         string? defaultModel = null)
        {
            _factory = factory;
            _defaultProvider = defaultProvider;
            _defaultModel = defaultModel;
        }

        public async Task<string> GetLanguageLevelAsync(
            string lessonUid,
            string text,
            string langTarget,                 // e.g., "en"
            string model = null,                 // e.g., "gpt-4o-mini"
            double temperature = 0.0,
            int seed = 0,
            TimeSpan? timeout = null,
            CancellationToken ct = default)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return string.Empty;
            }

            // Writes to a static setting, so every later reader of AppSettings.AIChannel sees the
            // cloud key. This happens on every non-blank call.
            AppSettings.AIChannel = AiProviderKeys.Cloud;

            // The provider and model passed to the constructor are used here, and either may be
            // null.
            IAiResponsesRunner runner = _factory.Create(_defaultProvider, _defaultModel);
            object schema = LanguageLevelSchema.Build(langTarget);
            string sysPrompt = LanguageLevelPrompts.BuildSystemPrompt(langTarget);
            object userPayload = LanguageLevelPrompts.BuildUserPayload(text, langTarget);

            // The timeout defaults to 30 seconds. The model argument may be null, and it goes to
            // the runner as it is.
            LevelOnly result = await runner.GenerateAsync<LevelOnly>(route: "ai",
                langTarget: langTarget,
                lessonUid: lessonUid,
                schema: schema,
                system: sysPrompt,
                user: userPayload,
                model: model,
                temperature: temperature,
                seed: seed,
                timeout: timeout ?? TimeSpan.FromSeconds(30),
                ct: ct
            );

            // 回傳等級值（例如 A1/B2…）
            return result.Level;
        }
    }

    /// <summary>
    /// The structured reply carries only the level string, such as A1 or B2.
    /// </summary>
    public record LevelOnly(string Level);
}
