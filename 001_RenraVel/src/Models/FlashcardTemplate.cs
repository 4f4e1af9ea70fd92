namespace RenraVel.Models
{
    /// <summary>
    /// How a flashcard is shown: which elements appear on the prompt and answer sides, and how
    /// many seconds each side stays up (0 means it waits for the user).
    /// </summary>
    public class FlashcardTemplate
    {
        public int PromptSeconds { get; set; }
        public int AnswerSeconds { get; set; }
        public FlashcardElement PromptMask { get; set; }
        public FlashcardElement AnswerMask { get; set; }
    }
}
