using System;

namespace Beltato
{
    public static class PlayerPreferencesManager
    {
        private static readonly string MusicMutedKey = "MusicMuted";
        private static readonly bool MusicMutedDefault = false;
        /// <summary>
        /// Stored as an int, 1 for muted and 0 otherwise, since PlayerPrefs has no bool type.
        /// </summary>
        public static bool MusicMuted {
            // If MusicMutedKey is found in phone memory return 1 == True else false
            get
            {
                if (UnityEngine.PlayerPrefs.HasKey(MusicMutedKey))
                    return UnityEngine.PlayerPrefs.GetInt(MusicMutedKey) > 0;
                // If Music Key not exists in PlayerPrefs create it with default false value from convert to int
                // 0 = false, 1 = true
                UnityEngine.PlayerPrefs.SetInt(MusicMutedKey, Convert.ToInt32(MusicMutedDefault));
                // The first read writes the default to disk, so later reads find the key.
                UnityEngine.PlayerPrefs.Save();
                return MusicMutedDefault;
            }
            set
            {
                // Set Value in Prefs
                UnityEngine.PlayerPrefs.SetInt(MusicMutedKey, value ? 1 : 0);
                UnityEngine.PlayerPrefs.Save();
            }
        }
    }
}
