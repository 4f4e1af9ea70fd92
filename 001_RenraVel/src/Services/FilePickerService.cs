namespace RenraVel.Services;

/// <summary>
/// 檔案選擇器服務實作（使用 MAUI FilePicker）。
/// 呼叫 PickFileAsync("xlsx") 即可開啟 Windows/Android/iOS 檔案挑選視窗。
/// </summary>
public class FilePickerService : IFilePickerService
{
    /// <summary>
    /// 開啟檔案選擇視窗並回傳完整檔案路徑。
    /// </summary>
    /// <param name="extension">檔案副檔名（不包含點），例如 "xlsx" 或 "xlsm"。</param>
    /// <returns>使用者選取的檔案完整路徑；若取消則回傳 null。</returns>
    public async Task<string?> PickFileAsync(string extension)
    {
        // 平台對應的檔案類型設定
        var fileTypes = new FilePickerFileType(new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { extension } },
            { DevicePlatform.Android, new[] { string.Equals(extension.TrimStart('.'), "xlsx", StringComparison.OrdinalIgnoreCase) ? "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" : "application/vnd.ms-excel.sheet.macroEnabled.12" } },
            { DevicePlatform.iOS, new[] { string.Equals(extension.TrimStart('.'), "xlsx", StringComparison.OrdinalIgnoreCase) ? "org.openxmlformats.spreadsheetml.sheet" : "com.microsoft.excel.xlsm" } }
        });

        // 設定選擇器選項
        var options = new PickOptions
        {
            FileTypes = fileTypes,
            PickerTitle = "請選擇匯入檔案"
        };

        // 顯示系統檔案挑選器
        var result = await FilePicker.PickAsync(options);

        // 若使用者取消則回傳 null，否則回傳完整路徑
        return result?.FullPath;
    }
}
