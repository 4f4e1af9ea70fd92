/*
 * A page takes a lesson from its navigation query and passes it to its injected view model, then
 * starts the view model's initialization. It clears the view model's initialized flag each time it
 * appears and stops all playback when it disappears.
 */
using RenraVel.ViewModels;
using Microsoft.Maui.Controls;

namespace RenraVel.Views
{
    [QueryProperty(nameof(CurrentLesson), nameof(CurrentLesson))]
    public partial class LessonItemPronPage : ContentPage
    {
        private readonly LessonItemPronViewModel _vm;

        public LessonItemPronPage(LessonItemPronViewModel vm)
        {
            InitializeComponent();

            _vm = vm;
            BindingContext = _vm;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            _vm.Initialized = false;
        }

        public LessonWrapper CurrentLesson
        {
            get => _vm.CurrentLesson;
            set
            {
                _vm.CurrentLesson = value;
                // Started without awaiting, so the setter returns before initialization finishes.
                _vm.InitializeAsync();
            }
        }

        /// <summary>
        /// Stops playback through the binding context, which the constructor set to the same view
        /// model.
        /// </summary>
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            (BindingContext as LessonItemPronViewModel)?.StopPlayAll();
        }
    }
}
