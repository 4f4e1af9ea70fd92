/*
 * Holds one speaker's available target-language and native-language voices and the voice chosen
 * for each. An empty speaker name is displayed as "(Narrator)". The two value accessors return
 * null when no voice is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Collections.Generic;

namespace RenraVel.ViewModels
{
    public class SpeakerVoiceOption : ObservableObject
    {
        public string Speaker { get; set; } = "";

        public List<SettingOption> TargetVoices { get; set; } = new();
        public List<SettingOption> NativeVoices { get; set; } = new();

        public SettingOption SelectedTargetVoice { get; set; }
        public SettingOption SelectedNativeVoice { get; set; }

        public string DisplayName
        {
            get
            {
                if (!string.IsNullOrEmpty(Speaker))
                    return Speaker;

                return "(Narrator)";
            }
        }

        public string SelectedTargetVoiceValue => SelectedTargetVoice?.Value;
        public string SelectedNativeVoiceValue => SelectedNativeVoice?.Value;
    }
}
