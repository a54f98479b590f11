/*
 * Loads user preferences from an XML file once and exposes them as read-only static properties.
 * Each value is read from a child element of the root that is named after its property. Any value
 * that is missing or cannot be converted falls back to the default passed to Read.
 */
using System.Xml;

namespace Tempest.Client
{
    /// <summary>
    /// The user's preferences, read once from settings.xml in the application data folder; a
    /// missing file or key keeps the default.
    /// </summary>
    public static class Settings
    {
        public static bool EnableSounds { get; private set; }
        public static int MaxSquareSize { get; private set; }
        public static bool UseClickClick { get; private set; }
        public static bool UseAlternateZH { get; private set; }
        public static bool NotifyOnPlayerConnected { get; private set; }
        public static bool NotifyOnPlayerDisconnected { get; private set; }
        public static bool NotifyOnNewLobby { get; private set; }
        public static bool NotifyOnPrivateMessage { get; private set; }
        public static bool NotifyOnPlayerJoinedLobby { get; private set; }
        public static string ServerHost { get; private set; }
        public static string WebsiteAppPath { get; private set; }

        /// <summary>
        /// The static constructor runs once, on first access to any property. If the file cannot be
        /// loaded for any reason, it is treated as absent and every property takes its default.
        /// </summary>
        static Settings()
        {
            XmlDocument file = new XmlDocument();
            try
            {
                file.Load(Program.SettingsFilePath);
            }
            catch (System.Exception)
            {
                file = null;
            }
            EnableSounds = Read(file, "EnableSounds", true);
            MaxSquareSize = Read(file, "MaxSquareSize", 64);
            UseClickClick = Read(file, "UseClickClick", true);
            UseAlternateZH = Read(file, "UseAlternateZH", false);
            NotifyOnPlayerConnected = Read(file, "NotifyOnPlayerConnected", true);
            NotifyOnPlayerDisconnected = Read(file, "NotifyOnPlayerDisconnected", true);
            NotifyOnNewLobby = Read(file, "NotifyOnNewLobby", true);
            NotifyOnPrivateMessage = Read(file, "NotifyOnPrivateMessage", true);
            NotifyOnPlayerJoinedLobby = Read(file, "NotifyOnPlayerJoinedLobby", true);
            ServerHost = Read(file, "ServerHost", "server.chessclub.example");
            WebsiteAppPath = Read(file, "WebsiteAppPath", "http://www.chessclub.example/Tempest");
        }

        /// <summary>
        /// Takes the first child element of the root with the key's name and converts its trimmed
        /// text with Convert.ChangeType. For example, " 48 " for MaxSquareSize gives 48, while
        /// "abc" or "1" for a bool falls back to the default.
        /// </summary>
        private static T Read<T>(XmlDocument file, string key, T defaultValue)
        {
            XmlNode node = file == null || file.DocumentElement == null ? null : file.DocumentElement[key];
            if (node == null)
                return defaultValue;
            try
            {
                // The conversion uses the current culture, and any failure ends in the catch
                // below.
                return (T)System.Convert.ChangeType(node.InnerText.Trim(), typeof(T));
            }
            catch (System.Exception)
            {
                return defaultValue;
            }
        }
    }
}
