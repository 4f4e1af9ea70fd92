/*
 * Registers the translation services with dependency injection: the language mapper bound to the
 * "LanguageMap" section, the AI translator service per scope, the OpenAI and Azure option objects,
 * and the provider factory as a singleton. The option objects are filled from configuration once,
 * at registration, with built-in defaults for missing keys, so later configuration changes do not
 * reach them.
 */
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace RenraVel.Services.Translators;

public static class TranslationServiceRegistration
{
    /// <summary>
    /// 註冊翻譯核心服務
    /// </summary>
    /// <param name="services"></param>
    /// <param name="config"></param>
    /// <returns></returns>
    public static IServiceCollection AddTranslationCore(this IServiceCollection services, IConfiguration config)
    {
        services.Configure<LanguageMapOptions>(config.GetSection("LanguageMap"));
        // The mapper takes opt.Value in its constructor and is a singleton, so the language map is
        // read only once.
        services.AddSingleton<ILanguageMapper, ProviderLanguageMapper>();

        services.AddScoped<IAITranslatorService, AITranslatorService>();

        // OpenAI options（可由 appsettings 或 Environment 注入）
        var openAi = new OpenAiTranslatorOptions
        {
            BaseUrl = config["Translation:OpenAI:BaseUrl"] ?? "https://api.openai.com/v1/",
            ApiKey = config["Translation:OpenAI:ApiKey"] ?? "",
            Model = config["Translation:OpenAI:Model"] ?? "gpt-4o-mini",
        };
        services.AddSingleton(openAi);

        // Azure options（可由 appsettings 或 Environment 注入）
        var az = new AzureTranslatorOptions
        {
            Endpoint = config["Translation:Azure:Endpoint"] ?? "https://api.cognitive.microsofttranslator.com/",
            SubscriptionKey = config["Translation:Azure:SubscriptionKey"] ?? "",
            Region = config["Translation:Azure:Region"] ?? "",
        };
        services.AddSingleton(az);

        // 工廠
        services.AddSingleton<ITranslatorProviderFactory, TranslatorProviderFactory>();

        return services;
    }
}
