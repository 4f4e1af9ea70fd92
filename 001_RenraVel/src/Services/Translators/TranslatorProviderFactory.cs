/*
 * Builds translator providers: by default a server-backed provider that uses the shared API client
 * and local translation cache, and on request a direct provider that calls Azure or OpenAI with an
 * HTTP client from the injected factory. Create resolves missing provider and model values from
 * AppSettings before choosing, and starts a credit balance check that reads and updates the shared
 * UserSession.
 */
using RenraVel.Handler;
using RenraVel.Helpers;
using RenraVel.Models;
using RenraVel.Services.Api;
using RenraVel.Services.Remote;
using RenraVel.Storage;
using Zalrator.Domain.Interfaces;
using System.Net.Http;

namespace RenraVel.Services.Translators
{
   public class TranslatorProviderFactory : ITranslatorProviderFactory
   {
      private readonly IUserCreditApiClient _creditApi;
      private readonly IBaseApiClient _client;
      private readonly OpenAiTranslatorOptions _openAiOpt;
      private readonly AzureTranslatorOptions _azureOpt;
      private readonly ILanguageMapper _langMapper;
      private readonly IUserOwnedKeyStore _userKeys;
      private readonly ITranslatedTextCacheRepository _localCache;
      private readonly IHttpClientFactory _factory;
      public TranslatorProviderFactory(IUserCreditApiClient creditApi, IBaseApiClient client,
        ITranslatedTextCacheRepository localCache,
        ILanguageMapper langMapper,
        IHttpClientFactory factory = null,
        IUserOwnedKeyStore userKeys = null,
        OpenAiTranslatorOptions openAiOpt = null,
        AzureTranslatorOptions azureOpt = null)
      {
         _creditApi = creditApi;
         _client = client;
         _localCache = localCache;
         _langMapper = langMapper;
         _factory = factory;
         _openAiOpt = openAiOpt;
         _azureOpt = azureOpt;
      } 

      public ITranslatorProvider Create(string provider, string model, string channel, CancellationToken ct = default)
      {
         provider ??= AppSettings.TranslatorProvider;
         // This comparison ignores case: "Azure" or "azure" gets an empty model, and any other
         // provider gets the configured AI model when none was passed.
         model ??= provider.ToLower() == "azure" ? "" : AppSettings.TranslatorAIModel;
         if ("Cloud" == TranslatorChannel.Direct.ToString() && _factory != null && _userKeys != null)
            return CreateDirect(provider, model);
         CheckBalance();
         return new ServerTranslatorProvider(_client, _localCache, provider, model);
      }

      private async Task CheckBalance()
      {
         // The server is queried only when the cached balance is below SafeBalance; with
         // SafeBalance 10 and a cached 3, a fresh 5 is stored and accepted, while -1 is stored and
         // then throws. Zero does not throw.
         if (UserSession.Instance.Balance < (decimal)AppSettings.SafeBalance)
         {
            var result = await _creditApi.GetBalanceAsync(UserSession.Instance.UserId);
            var balance = result.Data;
            UserSession.Instance.Balance = balance;
            if (balance < 0)
               throw new CreditNotEnoughException(balance, "沒有點數可以使用, 請進行點數加值或訂閱");
         }
      }

      public ITranslatorProvider CreateDirect(string providerName, string modelName = null)
      {
         providerName ??= AppSettings.TranslatorProvider;
         modelName ??= AppSettings.TranslatorAIModel;
         // These names are matched case-sensitively, unlike Create; a name such as "azure" reaches
         // the default arm and throws NotSupportedException.
         return providerName switch
         {
            "Azure" => new AzureTranslatorProviderDirect(_factory.CreateClient(), _azureOpt, _langMapper),
            "OpenAI" => new OpenAiTranslatorProviderDirect(_factory.CreateClient("OpenAI"), new OpenAiTranslatorOptions()
            {
               BaseUrl = _openAiOpt.BaseUrl,
               ApiKey = _openAiOpt.ApiKey,
               Model = modelName ?? _openAiOpt.Model,
            }, _langMapper),
            _ => throw new NotSupportedException("Unknown provider: " + providerName)
         };
      }
      /// <summary>
      /// Turns a display label into provider and model ids; Azure and the cloud option carry a null
      /// model, and an unrecognised label falls back to the AppSettings pair.
      /// </summary>
      static (string providerId, string modelId) MapUiOption(string option)
      {
         return option switch
         {
            "Azure Translator" => ("Azure", null),
            "OpenAI - gpt-5-nano" => ("OpenAI", "gpt-5-nano"),
            "OpenAI - gpt-4o-mini"=> ("OpenAI", "gpt-4o-mini"),
            "OpenAI - gpt-3.5-turbo"=> ("OpenAI", "gpt-3.5-turbo"),
            "OpenAI - gpt-5-mini" => ("OpenAI", "gpt-5-mini"),
            "Cloud (auto)" => ("Cloud", null),
            _ => (AppSettings.TranslatorProvider, AppSettings.TranslatorAIModel),
         };
      }  
   }
}
