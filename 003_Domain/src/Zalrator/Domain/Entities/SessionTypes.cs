/*
 * String constants for session types, each equal to its own name, for example Quiz = "Quiz".
 */
namespace Zalrator.Domain.Entities
{
    /// <summary>學習階段類型</summary>
    public static class SessionTypes
    {
        public const string Flashcard = "Flashcard";
        public const string Quiz = "Quiz";
        public const string Review = "Review";
    }
}
