/*
 * Opens the platform share sheet for a local file, titled with its file name, or shows an alert
 * through the current Shell when the path does not exist.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Maui.ApplicationModel.DataTransfer;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;

namespace RenraVel.Helpers
{
    public static class FileShareHelper
    {
        public static async Task ShareFileAsync(string path)
        {
            if (!File.Exists(path))
            {
                await Shell.Current.DisplayAlertAsync("錯誤", "找不到檔案", "OK");
                return;
            }

            await Share.Default.RequestAsync(new ShareFileRequest
            {
                Title = Path.GetFileName(path),
                File = new ShareFile(path)
            });
        }
    }
}
