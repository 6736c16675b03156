/*
 * Loads the settings once per process from a JSON file under the local application data folder and
 * caches them in a static field. GetSettings returns that same instance every time. On first load,
 * a missing file is created with default values. An existing file is read and rewritten in
 * indented form, which adds any missing property with its default. SaveSettings writes the given
 * object to the same file but leaves the cached instance as it is.
 */
using System;
using System.IO;
using Newtonsoft.Json;

namespace Ui.Settings
{
    public class SettingsService
    {
        private static string _rootFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        private static string _trademark = "Talmetia";
        private static string _productName = "Location Control System";
        private static string _componentName = "LauncherUI";
        private static string _fileName = Path.Combine(new string[] { _rootFolder, _trademark, _productName, _componentName, "settings.json" });
        private static Settings _settings;

        public static Settings GetSettings()
        {
            // The file is read only on the first call, so later changes to it are not picked up.
            if (_settings == null) _settings = LoadSettings();
            return _settings;
        }

        private static Settings LoadSettings()
        {
            Settings settings = new Settings();
            if (!File.Exists(_fileName))
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_fileName));

                string output = JsonConvert.SerializeObject(settings, Formatting.Indented);
                using (StreamWriter outputFile = new StreamWriter(_fileName))
                {
                    outputFile.WriteLine(output);
                }
            }
            else
            {
                using (StreamReader sr = new StreamReader(_fileName))
                {
                    string jsonString = sr.ReadToEnd();
                    settings = JsonConvert.DeserializeObject <Settings>(jsonString);
                    // An empty or "null" JSON document deserializes to null, so the defaults are
                    // used instead. Malformed JSON throws out of GetSettings.
                    if(settings == null) settings = new Settings();
                }
                using (StreamWriter outputFile = new StreamWriter(_fileName))
                {
                    outputFile.WriteLine(JsonConvert.SerializeObject(settings, Formatting.Indented));
                }
            }

            return settings;
        }


        /// <summary>
        /// Creates the folder because saving may come before any load. StreamWriter replaces the
        /// whole file.
        /// </summary>
        public static void SaveSettings(Settings settings)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_fileName));

            using (StreamWriter outputFile = new StreamWriter(_fileName))
            {
                string output = JsonConvert.SerializeObject(settings, Formatting.Indented);
                outputFile.WriteLine(output);
            }
        }
    }
}
