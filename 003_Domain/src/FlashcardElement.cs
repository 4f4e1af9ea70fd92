/*
 * Bit flags for flashcard parts, so Audio | Target | IPA combines to 1 + 2 + 8 = 11.
 */
using System;

/// <summary>字卡顯示元素 (可複選)</summary>
[Flags]
public enum FlashcardElement
{
    None = 0,
    Audio = 1,
    Target = 2,
    POS = 4,
    IPA = 8,
    Native = 32,
    Image = 64,
    Grammar = 128,
    Example = 256,
    Definition = 512,
}
