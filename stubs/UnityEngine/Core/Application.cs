// Stand-in for the Unity engine (UnityEngine): Application, the player's facts and settings.
using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, LinuxPlayer = 13, LinuxEditor = 16,
        PS4 = 25, XboxOne = 27, Switch = 32
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hungarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown
    }

    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        static string persistentPath;

        public static string version
        {
            get
            {
                Version v = Assembly.GetEntryAssembly()?.GetName().Version;
                return v == null || v == new Version(0, 0, 0, 0) ? "1.0" : v.ToString(v.Revision > 0 ? 4 : v.Build > 0 ? 3 : 2);
            }
        }

        // The language of the machine's user interface: its neutral culture's English name, Chinese by script, the languages
        // the engine joins under one name, Unknown where none is set (the invariant culture of a C locale).
        public static SystemLanguage systemLanguage
        {
            get
            {
                CultureInfo culture = CultureInfo.CurrentUICulture;
                switch (culture.TwoLetterISOLanguageName)
                {
                    case "zh":
                        return culture.Name.Contains("Hant") || culture.Name.EndsWith("TW") || culture.Name.EndsWith("HK") || culture.Name.EndsWith("MO")
                            ? SystemLanguage.ChineseTraditional : SystemLanguage.ChineseSimplified;
                    case "nb": case "nn": case "no": return SystemLanguage.Norwegian;
                    case "sr": case "hr": case "bs": return SystemLanguage.SerboCroatian;
                    case "iv": return SystemLanguage.Unknown;
                }
                string name = CultureInfo.GetCultureInfo(culture.TwoLetterISOLanguageName).EnglishName;
                return Enum.TryParse(name, out SystemLanguage language) ? language : SystemLanguage.Unknown;
            }
        }

        public static RuntimePlatform platform
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
                return RuntimePlatform.LinuxPlayer;
            }
        }

        public static bool isPlaying { get { return true; } }
        /// <summary>
        /// Always true here; Unity reports whether the player window has focus.
        /// </summary>
        public static bool isFocused { get { return true; } }
        public static bool runInBackground { get; set; }

        public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
        public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }

        public static string persistentDataPath
        {
            get { return persistentPath ?? Path.Combine(dataPath, "UserData"); }
            // Unity's property is read-only; here a set value replaces the default folder beside
            // the build.
            set { persistentPath = value; }
        }

        public static void Quit() { Engine.quitRequested = true; }

        /// <summary>
        /// Only logs the URL here; Unity opens it with the system's handler.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            logMessageReceived?.Invoke(condition, stackTrace, type);
        }
    }
}
