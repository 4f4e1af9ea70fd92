/*
 * Record pairing hashtag terms with keyword terms as two string lists.
 */
namespace Zalrator.Data.Helpers;
public record SearchQuery(List<string> Hashtags, List<string> Keywords);
