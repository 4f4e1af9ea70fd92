/*
 * Switches the app's display language and serves localized resources by key, so UI bindings to the
 * indexer refresh when the language changes.
 */
using RenraVel.Resources.Strings;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;

namespace RenraVel.Services
{
    public class LocalizationService : INotifyPropertyChanged
    {
        /// <summary>
        /// Looks the key up in the culture set by SetLanguage; a key with no resource yields an
        /// empty byte array instead of null.
        /// </summary>
        public object this[string resourceKey] =>
                    AppResources.ResourceManager.GetObject(resourceKey, AppResources.Culture) ?? Array.Empty<byte>();

        public event PropertyChangedEventHandler PropertyChanged;
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// An unknown code throws from the CultureInfo constructor before any state changes. Only
        /// the calling thread's cultures are set, and AppResources.Culture controls what the
        /// indexer returns.
        /// </summary>
        public void SetLanguage(string cultureCode)
        {
            var culture = new CultureInfo(cultureCode);
            Thread.CurrentThread.CurrentCulture = culture;
            Thread.CurrentThread.CurrentUICulture = culture;
            AppResources.Culture = culture;

            LanguageChanged?.Invoke(this, EventArgs.Empty);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(null)); // 提示 UI 刷新所有綁定
        }
        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        public void SetCulture(CultureInfo culture)
        {
        }
    }
}
