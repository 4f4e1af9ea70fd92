/*
 * Defines file-picker filters for text/CSV, Excel, JSON and PDF. Windows entries use extensions,
 * iOS and Mac Catalyst use uniform type identifiers, and Android uses MIME types. Each property is
 * expression-bodied, so every access builds a new FilePickerFileType and dictionary. Platforms
 * absent from a dictionary have no filter entry.
 */
using System.Collections.Generic;
using Microsoft.Maui.Devices;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers;

public static class FileTypeConstants
{
    public static FilePickerFileType TextOrCsv => new(
        new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".txt", ".csv" } },
            { DevicePlatform.iOS, new[] { "public.plain-text", "public.comma-separated-values-text" } },
            { DevicePlatform.Android, new[] { "text/plain", "text/csv" } },
            { DevicePlatform.MacCatalyst, new[] { "public.plain-text", "public.comma-separated-values-text" } },
        });

    public static FilePickerFileType Excel => new(
        new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".xls", ".xlsx" } },
            { DevicePlatform.iOS, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
            { DevicePlatform.Android, new[] { "application/vnd.ms-excel", "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet" } },
            { DevicePlatform.MacCatalyst, new[] { "com.microsoft.excel.xls", "org.openxmlformats.spreadsheetml.sheet" } },
        });

    public static FilePickerFileType Json => new(
        new Dictionary<DevicePlatform, IEnumerable<string>>
        {
            { DevicePlatform.WinUI, new[] { ".json" } },
            { DevicePlatform.iOS, new[] { "public.json" } },
            { DevicePlatform.Android, new[] { "application/json" } },
            { DevicePlatform.MacCatalyst, new[] { "public.json" } },
        });

    public static FilePickerFileType Pdf => new(
    new Dictionary<DevicePlatform, IEnumerable<string>>
    {
        { DevicePlatform.WinUI, new[] { ".pdf" } },
        { DevicePlatform.iOS, new[] { "com.adobe.pdf" } },
        { DevicePlatform.Android, new[] { "application/pdf" } },
        { DevicePlatform.MacCatalyst, new[] { "com.adobe.pdf" } },
    });
}
