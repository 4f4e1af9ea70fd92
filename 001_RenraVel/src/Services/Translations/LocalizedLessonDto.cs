/*
 * Immutable record pairing a lesson UID with its title and native-language title.
 */
namespace RenraVel.Services.Translations
{
   public record LocalizedLessonDto(string LessonUid,string Title, string TitleNative);
}
