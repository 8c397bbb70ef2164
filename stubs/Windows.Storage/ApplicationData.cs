// Stand-in for UWP's Windows.Storage local settings, which the host app shares with this helper.
// The values live in one JSON file so that the host and the helper, as separate processes, see
// the same settings.
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Windows.Storage
{
    public class ApplicationData
    {
        public static ApplicationData Current { get; } = new ApplicationData();

        public ApplicationDataContainer LocalSettings { get; } = new ApplicationDataContainer();
    }

    public class ApplicationDataContainer
    {
        public PropertySet Values { get; } = new PropertySet();
    }

    public class PropertySet
    {
        private static readonly string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Win32PrintComponent", "settings.json");
        // Read when the settings are first used, so that what the host wrote before starting the
        // helper is seen.
        private readonly Dictionary<string, object> values = File.Exists(path) ? JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(path)) : new Dictionary<string, object>();

        public object this[string key]
        {
            get
            {
                // A missing key gives null, as UWP's local settings do.
                object value;
                return values.TryGetValue(key, out value) ? value : null;
            }
            set
            {
                // Written on every set, so the host reads the answer once the helper has exited.
                values[key] = value;
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, JsonConvert.SerializeObject(values, Formatting.Indented));
            }
        }

        public bool ContainsKey(string key)
        {
            return values.ContainsKey(key);
        }
    }
}
