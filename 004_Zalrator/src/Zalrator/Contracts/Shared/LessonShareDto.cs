/*
 * Carries one lesson share between an owner and a target user as a mutable record.
 */
namespace Zalrator.Contracts.Shared
{
    public record LessonShareDto
    {
        /// <summary>
        /// The null! initialisers only silence nullable warnings, so each string stays null until
        /// it is assigned.
        /// </summary>
        public string ShareUid { get; set; } = null!;
        public string LessonUid { get; set; } = null!;
        public string TargetUserId { get; set; } = null!;
        public string OwnerUserId { get; set; } = null!;
        public bool IsToDelete { get; set; }
    }
}
