using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using RenraVel.Services;
using System;
using System.Threading.Tasks;

namespace RenraVel.ViewModels
{
    public partial class ImportWordViewModel : ObservableObject
    {
        private readonly IWordService _wordService;
        private readonly IFilePickerService _filePickerService;

        [ObservableProperty]
        private string statusMessage;

        public ImportWordViewModel(IWordService wordService, IFilePickerService filePickerService)
        {
            _wordService = wordService;
            _filePickerService = filePickerService;
            // Initial text shown before any pick is made.
            StatusMessage = "Ready to import words.";
        }

        [RelayCommand]
        private async Task ImportExcelAsync()
        {
            try
            {
                // 1️⃣ 選擇 Excel 或 CSV 檔案
                var file = await _filePickerService.PickFileAsync(".xlsx");    // or ".csv"
                // A cancelled pick returns null and ends the command quietly with no status
                // change.
                if (file == null) return;
            }
            catch (Exception ex)
            {
                // Picker failures are reported in the status line instead of being rethrown to the
                // command.
                StatusMessage = $"Error: {ex.Message}";
            }
        }
    }
}
