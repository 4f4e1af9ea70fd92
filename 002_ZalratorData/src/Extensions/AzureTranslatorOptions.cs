/*
 * Empty options holder with only a parameterless constructor and no settings.
 */
namespace Zalrator.Data.Extensions;

internal class AzureTranslatorOptions
{
    public AzureTranslatorOptions()
    {
    }
}
