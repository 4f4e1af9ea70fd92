/*
 * Exposes a Word entity's fields as read-only properties for binding, plus an observable list of
 * example strings that starts empty. Ex yields a speaker symbol and IsVisible is true only when a
 * word was supplied; the other getters read the word directly.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Entities;

namespace RenraVel.ViewModels
{
    public partial class WordWrapper : ObservableObject
    {
        private readonly Word _word;

        public WordWrapper(Word word)
        {
            _word = word;
            Examples = new List<string>();
        }

        public string WordId => _word.WordId;
        public string Lemma => _word.Lemma;
        public string Level => _word.Level;
        public string PartOfSpeech => _word.PartOfSpeech;
        public string IPA => _word.IPA;
        public string Definition => _word.Definition;
        public string Example => _word.Example;
        public string Ex => _word != null ? "🔊" : "";
        public bool IsVisible => _word != null;

        [ObservableProperty]
        private List<string> examples;
    }
}
