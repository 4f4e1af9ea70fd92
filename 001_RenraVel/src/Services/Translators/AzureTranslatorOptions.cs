/*
 * Holds the endpoint, subscription key and optional region that AzureTranslatorProviderDirect
 * reads in its constructor.
 */
namespace RenraVel.Services.Translators
{
    public sealed class AzureTranslatorOptions
    {
        public string Endpoint { get; set; } = "https://api.cognitive.microsofttranslator.com/";
        public string SubscriptionKey { get; set; } = "";
        public string Region { get; set; } = ""; // e.g. "eastus2"
    }
}
