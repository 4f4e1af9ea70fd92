/*
 * Loads a word-to-level map from a JSON file and looks up levels by lowercased word; a missing
 * file, an unloaded map or an unknown word all give level 0.
 */
using System.Text.Json;

public class WordLevelService
{
    private Dictionary<string, int>? _wordLevels;

    public async Task LoadFromJsonAsync(string jsonFilePath)
    {
        if (!File.Exists(jsonFilePath)) { _wordLevels = new Dictionary<string, int>(); return; }
        using var stream = File.OpenRead(jsonFilePath);
        _wordLevels = await JsonSerializer.DeserializeAsync<Dictionary<string, int>>(stream);
    }

    public int GetLevel(string word)
    {
        if (_wordLevels == null) return 0;
        return _wordLevels.TryGetValue(word.ToLower(), out var level) ? level : 0;
    }
}
