/*
 * Defines XML-serializable window-placement records, with one ViewConfig per window. Each
 * ViewConfig is created in the GlobalConfig constructor, so a fresh instance has no null sections.
 * View models read a section to place their window, and write it back to config.xml when the
 * window closes.
 */
namespace ScanViewer
{
    using System;

    [Serializable]
    public class ViewConfig
    {
        public bool MaxStateForm { get; set; }
        public int FLeft { get; set; }
        public int FTop { get; set; }
        public int FWidth { get; set; }
        public int FHeight { get; set; }

        /// <summary>
        /// The defaults are a 500 by 300 window at the origin that is not maximised. Readers skip
        /// stored sizes of zero or less.
        /// </summary>
        public ViewConfig()
        {
            MaxStateForm = false;
            FLeft = 0;
            FTop = 0;
            FWidth = 500;
            FHeight = 300;
        }

    }

    [Serializable]
    public class GlobalConfig
    {
        public const string ConfigFileName = "config.xml";
        public const string SettingsFileName = "settings.xml";

        public ViewConfig MainConfig { get; set; }
        public ViewConfig SettingsConfig { get; set; }
        public ViewConfig ScannerExpandedConfig { get; set; }
        public ViewConfig ScannerParametersConfig { get; set; }
        public ViewConfig AboutConfig { get; set; }

        public GlobalConfig()
        {
            MainConfig = new ViewConfig();
            SettingsConfig = new ViewConfig();
            ScannerExpandedConfig = new ViewConfig();
            ScannerParametersConfig = new ViewConfig();
            AboutConfig = new ViewConfig();
        }
    }
}
