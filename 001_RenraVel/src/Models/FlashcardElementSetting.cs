/*
 * Marks one flashcard element as shown on the prompt side, the answer side or both, with a Source
 * label that defaults to "Item".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using RenraVel.Helpers;
using RenraVel.Services;
using Microsoft.Maui.ApplicationModel;

namespace RenraVel.Models
{
    public partial class FlashcardElementSetting : ObservableObject
    {
        public FlashcardElement Element { get; set; }
        public bool IsPrompt { get; set; }
        public bool IsAnswer { get; set; }
        public string Source { get; set; } = "Item";
    }
}
