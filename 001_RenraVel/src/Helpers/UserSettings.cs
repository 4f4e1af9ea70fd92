/*
 * Wraps MAUI Preferences so that every key is prefixed with the current user's id and "_". This
 * keeps each user's settings apart: user "42" with key "theme" is stored as "42_theme". The prefix
 * is read on each call, so changing the session user changes which entries are read and written.
 */
namespace RenraVel.Helpers
{
    public static class UserSettings
    {
        /// <summary>
        /// The user id is read from UserSession.Instance on every call.
        /// </summary>
        private static string Prefix => RenraVel.Models.UserSession.Instance.UserId + "_";

        public static void Set(string key, string value)
            => Preferences.Set(Prefix + key, value);

        public static string Get(string key, string defaultValue = "")
            => Preferences.Get(Prefix + key, defaultValue);

        public static void Set(string key, bool value)
            => Preferences.Set(Prefix + key, value);

        public static bool Get(string key, bool defaultValue = false)
            => Preferences.Get(Prefix + key, defaultValue);

        public static void Set(string key, int value)
            => Preferences.Set(Prefix + key, value);

        public static int Get(string key, int defaultValue = 0)
            => Preferences.Get(Prefix + key, defaultValue);

        public static void Remove(string key)
            => Preferences.Remove(Prefix + key);

        public static bool ContainsKey(string key)
            => Preferences.ContainsKey(Prefix + key);

        public static void ClearForCurrentUser()
        {
        }
    }
}
