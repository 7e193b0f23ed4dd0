/*
 * The kiosk's settings, read once from Settings.xml beside the program.
 */
using System;
using System.IO;
using System.Xml.Serialization;
using Garvifen.BusinessObjects;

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
        public DeviceSettings DeviceSettings { get; set; } = new DeviceSettings();
        /// <summary>The service whose entry page the kiosk starts on.</summary>
        public KioskService KioskService { get; set; }
    }

    public class DeviceSettings
    {
        /// <summary>The name of the dispenser's DeviceType: CVD, Cell or Syncotek.</summary>
        public string DispenserType { get; set; }
        public bool UseCoinAcceptor { get; set; }
        public bool UsePosTerminal { get; set; }
        public bool UseBarcodeScanner { get; set; }
        public bool UseNfcReader { get; set; }
        /// <summary>The name of the card reader's DeviceType, ETicketReader when there is one.</summary>
        public string CardReaderType { get; set; }
        public string CardReaderUrl { get; set; }
    }

    public class PrintersSettings
    {
        public bool WorkWithoutPrinter { get; set; }
        public int EncashCheckCount { get; set; }
    }
}
