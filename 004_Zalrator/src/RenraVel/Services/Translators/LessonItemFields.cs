/*
 * Defines constant string keys for a lesson item's target and native text, each with a chunks
 * variant.
 */
namespace RenraVel.Services.Translators;

public static class LessonItemFields
{
    public const string Target = "Target";
    public const string TargetChunks = "TargetChunks";
    public const string Native = "Native";
    public const string NativeChunks = "NativeChunks";
}
