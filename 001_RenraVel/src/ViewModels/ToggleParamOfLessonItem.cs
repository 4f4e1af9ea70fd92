/*
 * Carries, as one immutable object, a lesson item wrapper, a learning book, a flag telling whether
 * the item is currently in that book, and an optional UI element, all set in the constructor.
 */
using Zalrator.Domain.Entities;
using Microsoft.Maui.Controls;

namespace RenraVel.ViewModels
{
    public sealed class ToggleParamOfLessonItem
    {
        public LessonItemWrapper Item { get; }
        public LearningBook Book { get; }
        public bool CurrentlyIn { get; }
        public Element? Host { get; }

        public ToggleParamOfLessonItem(LessonItemWrapper item, LearningBook book, bool currentlyIn, Element? host = null)
        {
            Item = item;
            Book = book;
            CurrentlyIn = currentlyIn;
            Host = host;
        }
    }
}
