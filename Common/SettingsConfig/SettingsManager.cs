/*
 * The kiosk's settings, read once from Settings.xml beside the program.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace SettingsConfig
{
    public class SettingsManager
    {
        public Settings Settings { get; } = Load();

        private static Settings Load()
        {
            using var file = File.OpenRead(Path.Combine(AppContext.BaseDirectory, "Settings.xml"));
            return (Settings)new XmlSerializer(typeof(Settings)).Deserialize(file);
        }
    }

    public class Settings
    {
        /// <summary>The SQLite file, relative to the program's folder.</summary>
        public string DatabasePath { get; set; }
        public PrintersSettings PrintersSettings { get; set; } = new PrintersSettings();
    }

    public class PrintersSettings
    {
        public bool WorkWithoutPrinter { get; set; }
        public int EncashCheckCount { get; set; }
    }
}
