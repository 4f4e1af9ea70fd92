using CommunityToolkit.Mvvm.ComponentModel;
using Zalrator.Domain.Enums;
using RenraVel.Data;
using RenraVel.Helpers;
using RenraVel.Models;
using Microsoft.Extensions.Localization;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace RenraVel.ViewModels
{
    /// <summary>
    /// One cell of the SRS calendar; only IsSelected raises change notifications, so other
    /// properties must be set before the cell is bound.
    /// </summary>
    public class SrsCalendarDayVm : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool _isSelected;

        public DateTime Day { get; set; }

        public int? Stage { get; set; }   //(0=New, 1=Learning, 2=Due, 3=Graduated)
        /// <summary>
        /// Maps Stage to a localized label; null or any value outside 0–3 yields null so no pill is
        /// shown.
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

        public bool IsWeekend { get; set; }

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
                // Skips the notification when the value is unchanged, avoiding redundant UI
                // updates.
                if (_isSelected == value)
                    return;

                _isSelected = value;

                OnPropertyChanged(nameof(IsSelected));
            }
        }
        protected void OnPropertyChanged([CallerMemberName] string name = null)
        {
            PropertyChanged?.Invoke(this,
                new PropertyChangedEventArgs(name));
        }

       

        public bool IsInCurrentWeek { get; set; }

    }
}
