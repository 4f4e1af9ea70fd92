/*
 * Holds a log view's state: an observable collection of log entries for list binding and an
 * observable messages string.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;

namespace RenraVel.ViewModels
{
    public partial class LogViewModel : ObservableObject
    {
        public ObservableCollection<RenraVel.Models.LogEntry> LogEntries { get; set; } = new();
        [ObservableProperty] private string messages;
        public LogViewModel()
        {
        }

    }
}
