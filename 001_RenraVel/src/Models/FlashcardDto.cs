/*
 * Carries one flashcard's data between layers as plain settable properties, mostly nullable
 * strings for the target text, its readings and pronunciations, the translation, example,
 * definition and audio and image paths.
 */
using Zalrator.Domain.Entities;
using RenraVel.Helpers;

namespace RenraVel.Models
{
    public class FlashcardDto
    {
        public string? LearningItemUid {  get; set; }
        public string? LessonUid { get; set; }
        /// <summary>
        /// Not nullable, so an unset ItemType holds the enum's zero value.
        /// </summary>
        public LessonItemType ItemType { get; set; }
        public string? AudioPath { get; set; }
        public string? Target { get; set; }
        public string? TargetReading { get; set; }
        public string? TargetMask { get; set; }
        public string? ImagePath { get; set; }
        public string? POS { get; set; }
        public string? IPA { get; set; }
        public string? IPA1 { get; set; }
        public string? IPA2 { get; set; }
        public string? Native { get; set; }
        public string? Example { get; set; }
        public string? Definition { get; set; }
        public string? WordId { get; set; }
        public string? ItemUid { get; set; }
    }
}
