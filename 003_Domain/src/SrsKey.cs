/*
 * Builds and parses string keys that name one learning item together with the prompt and answer
 * element masks, so each direction of a card gets its own key. BuildId writes the masks as
 * integers, ForT2N and ForN2T fix the masks for the two standard directions, and Parse turns a key
 * back into its three parts.
 */
using Zalrator.Domain;

public static class SrsKey
{
    // Shape: "LI|p:{promptMask}|a:{answerMask}"
    public static string BuildId(string learningItemUid, FlashcardElement prompt, FlashcardElement answer)
        => $"{learningItemUid}|p:{(int)prompt}|a:{(int)answer}";

    // Standard mode presets (WordToNative)
    public static string ForT2N(string liUid) =>
        BuildId(liUid,
            prompt: FlashcardElement.Target,
            answer: FlashcardElement.Audio | FlashcardElement.Target | FlashcardElement.Native);

    // Standard mode presets (NativeToWord)
    public static string ForN2T(string liUid) =>
        BuildId(liUid,
            prompt: FlashcardElement.Native,
            answer: FlashcardElement.Audio | FlashcardElement.Target);

    // Parses a key back into its parts
    public static (string liUid, FlashcardElement prompt, FlashcardElement answer) Parse(string key)
    {
        // The first segment is taken as the item id. For example, "L1|p:2|a:7" yields ("L1",
        // (FlashcardElement)2, (FlashcardElement)7).
        var parts = key.Split('|');
        var liUid = parts[0];
        int p = 0, a = 0;
        // A missing segment leaves its mask at 0. If a prefix appears twice, the later segment
        // wins.
        foreach (var s in parts.Skip(1))
        {
            // TryParse writes 0 on failure, so "p:x" resets p to 0.
            if (s.StartsWith("p:")) int.TryParse(s.AsSpan(2), out p);
            if (s.StartsWith("a:")) int.TryParse(s.AsSpan(2), out a);
        }
        return (liUid, (FlashcardElement)p, (FlashcardElement)a);
    }
}
