/*
 * Reports whether the app runs on a phone-sized screen and builds a DeviceDto from platform, app
 * information and the stored installation id.
 */
using System;
using Zalrator.Contracts.Shared;
using Microsoft.Maui;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Devices;

namespace RenraVel.Helpers;

public class DeviceHelper
{
    /// <summary>統一的裝置判定方法（不使用 UserIdiom，只看實體螢幕大小）</summary>
    public static bool IsPhone()
    {
        // 只有平板、桌面一定不是手機
        if (DeviceInfo.Idiom == DeviceIdiom.Desktop || DeviceInfo.Idiom == DeviceIdiom.Tablet)
            return false;

        // Idiom 是手機時，加上實體螢幕尺寸判定
        if (DeviceInfo.Idiom == DeviceIdiom.Phone)
        {
            // Dividing pixels by density gives dp, and dividing by 160 gives inches; for example
            // 1080×2400 at density 3 is 2.25×5 in, a diagonal of about 5.48, so it counts as a
            // phone.
            var displayInfo = DeviceDisplay.MainDisplayInfo;
            // 實體寬高（inch）
            double widthDp = displayInfo.Width / displayInfo.Density / 160.0;
            double heightDp = displayInfo.Height / displayInfo.Density / 160.0;

            // 對角線（inch）
            double diagonal = Math.Sqrt(widthDp * widthDp + heightDp * heightDp);

            // 這裡設 7.0 作為手機定義的截止（可再調整）
            return diagonal <= 7.0;
        }

        // 其他裝置類型視為手機
        return true;
    }

    /// <summary>
    /// 取得目前裝置資訊 DTO（InstallationId / 製造商與型號 / OS / AppVersion）
    /// </summary>
    public static DeviceDto GetDeviceDto()
    {
        var manufacturer = DeviceInfo.Manufacturer;
        var model = DeviceInfo.Model;
        var osType = DeviceInfo.Platform.ToString().ToLowerInvariant();
        string appVersion = $"{AppInfo.VersionString}({AppInfo.BuildString})";

        // The OS is the lower-cased platform name, and the app version reads as "version(build)".
        return new DeviceDto(
            AppSettings.InstallationId,
            manufacturer + " " + model,
            osType,
            appVersion
        );
    }

}
