/*
 * Wraps a LessonItem for binding in the vocabulary list. Uid, target text and sentence are read
 * straight from the entity. Native writes through to the entity and raises a change notification
 * only when the value actually changes. SpeakAsync reads the item's target text aloud with the
 * voice that VoiceHelper picks for the configured TTS provider and target language.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Helpers;
using RenraVel.Services;
using Zalrator.Domain.Entities;
using Zalrator.Data.Helpers;
using System;
using System.Threading.Tasks;

namespace RenraVel.ViewModels
{
    public partial class VocabWrapper : ObservableObject
    {
        private readonly IWordService _wordService;
        private readonly ITranslationService _translationService;
        private readonly TTSService _ttsService;

        public LessonItem Entity { get; }

        [ObservableProperty]
        private WordWrapper wordDetail;

        [ObservableProperty]
        private PhraseWrapper phraseDetail;

        public string ItemUid => Entity.LessonItemUid;

        public string Target => Entity.Target;

        public string Native
        {
            get => Entity.Native;
            set
            {
                // An unchanged value returns early, so bindings are not notified needlessly.
                if (Entity.Native == value) return;
                Entity.Native = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Null-conditional access yields null when the item has no linked sentence.
        /// </summary>
        public string Sentence => Entity?.Sentence?.Target;

        public VocabWrapper(LessonItem item, TTSService ttsService)
        {
            Entity = item;
            _ttsService = ttsService;
        }

        [RelayCommand]
        private async Task SpeakAsync()
        {
            // The voice is chosen again on every call from the current settings, so a change of
            // provider or target language takes effect at the next playback.
            var option = VoiceHelper.GetVoiceByLanguage(AppSettings.TtsProvider, AppSettings.LangTarget);
            await _ttsService.PlayTextAsync(Entity.LessonUid, AppSettings.TtsProvider, Target, option.Value, false, 100, 1, 0, true);
        }

        private async Task TranslateAsync()
        {
            if (string.IsNullOrWhiteSpace(Target)) return;

        }
    }
}
