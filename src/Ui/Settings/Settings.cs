/*
 * User settings stored as JSON. The initial values act as defaults whenever the file is missing or
 * lacks a property.
 */
using Newtonsoft.Json;

namespace Ui.Settings
{
    public class Settings
    {
        public string LCSInstallationPath { get; set; } = @"C:\Program Files (x86)\Anvio\LocationControlSystem";
        public bool AutoOpenWeb { get; set; } = true;
        public bool OpenWebInLauncher { get; set; } = true;
        public string ConnectionIpAddress { get; set; } = "127.0.0.1";
    }
}
