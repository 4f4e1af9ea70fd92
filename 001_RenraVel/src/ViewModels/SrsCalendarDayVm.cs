/*
 * Computes display values for one calendar day. Weekend, today, text and background colors and
 * opacity are computed on each read from Date and IsCurrentMonth. Colors fall back to white when
 * the application resources lack the named keys. StagePill turns the numeric Stage into a
 * localized label.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Enums;
using RenraVel.Helpers;
using RenraVel.Models;
using Microsoft.Extensions.Localization;
using Microsoft.Maui.Graphics;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenraVel.ViewModels
{
    /// <summary>
    /// One cell of the SRS calendar. Date, IsCurrentMonth and the three texts raise change
    /// notifications, and so does IsSelected; the other plain properties must be set before the
    /// cell is bound.
    /// </summary>
    public partial class SrsCalendarDayVm : ObservableObject
    {
        private bool _isSelected;

        /// <summary>
        /// The generated Date and IsCurrentMonth properties notify only for themselves. Bindings to
        /// IsWeekend, IsToday, DayTextColor, Opacity and BackgroundColor are not told when these
        /// change.
        /// </summary>
        [ObservableProperty]
        private DateTime date;
        [ObservableProperty]
        private bool isCurrentMonth;
        [ObservableProperty]
        private string totalText;
        [ObservableProperty]
        private string lastReviewedText;
        [ObservableProperty]
        private string dueText;

        public DateTime Day { get; set; }

        public int? Stage { get; set; }   //(0=New, 1=Learning, 2=Due, 3=Graduated)
        /// <summary>
        /// Stage 0 to 3 gives the localized New, Learning, Due or Graduated text. Null or any other
        /// number gives null.
        /// </summary>
        public string? StagePill
        {
            get
            {
                if (Stage == null)
                {
                    return null;
                }
                else if (Stage == 0)
                {
                    return LocalizationHelpers.GetText("New"); 
                }
                else if (Stage == 1)
                {
                    return LocalizationHelpers.GetText("Learning"); 
                }
                else if (Stage == 2)
                {
                    return LocalizationHelpers.GetText("Due"); 

                }
                else if (Stage == 3)
                {
                    return LocalizationHelpers.GetText("Graduated"); 

                }
                return null;
            }
        }

        public bool IsCompleted { get; set; }

        /// <summary>
        /// Reads Date, not Day. The two are separate properties, and only Date drives the display
        /// values.
        /// </summary>
        public bool IsWeekend =>
            Date.DayOfWeek == DayOfWeek.Saturday || Date.DayOfWeek == DayOfWeek.Sunday;

        public bool IsToday =>
            Date.Date == DateTime.Today;

        public Color DayTextColor =>
            IsToday ? Colors.Red : GetTextColor();

        /// <summary>
        /// Uses IsCurrentMonth. IsInCurrentMonth is a separate plain property that this does not
        /// read.
        /// </summary>
        public double Opacity =>
            IsCurrentMonth ? 1.0 : 0.3;

        // ✅ 기본 배경색
        public Color BackgroundColor =>
            IsWeekend ? Color.FromRgba("#343a40") : GetBGColor();

        public bool IsInCurrentMonth { get; set; }

        #region Stroke logical
       
        public int Interval { get; set; }

        public string Status { get; set; }
        public DateTimeOffset? CompletedAt { get; set; }

        public string? Notes { get; set; }
        #endregion
        public bool IsSelected
        {
            get => _isSelected;
            set
            {
                // Equal values return early, so setting the same state raises no notification.
                if (_isSelected == value)
                    return;

                _isSelected = value;

                OnPropertyChanged(nameof(IsSelected));
            }
        }
        public bool IsInCurrentWeek { get; set; }

        private Color GetTextColor()
        {
            // Looks up the key in the application resources, where App merges the selected theme.
            // A missing key or a value that is not a Color falls back to white.
            if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("TextColor", out var color) == true
                && color is Color c)
                return c;

            return Colors.White; // 못 찾으면 fallback
        }

        private Color GetBGColor()
        {
            // Same lookup for PageBackgroundColor, which is used for weekday backgrounds; weekends
            // get the fixed hex color instead.
            if (Microsoft.Maui.Controls.Application.Current?.Resources.TryGetValue("PageBackgroundColor", out var color) == true
                && color is Color c)
                return c;

            return Colors.White; // 못 찾으면 fallback
        }

    }
}
