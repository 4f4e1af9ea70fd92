/*
 * Names the two routes a translator can take: Cloud or Direct.
 */
namespace RenraVel.Services.Translators;

public enum TranslatorChannel
{
    Cloud,
    Direct
}
