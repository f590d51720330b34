/*
 * Persists one settings object of type T as XML in settings.xml under the application's base
 * directory. Load overwrites the caller's variable only when a read succeeds. Save creates or
 * truncates the file and writes the whole object.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace Contracts.Services
{
    public class SettingsService<T>
    {
        private const string SettingsFileName = "settings.xml";

        public void Load(ref T settings)
        {
            string fileName = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName);
            var serializer = new XmlSerializer(typeof(T));
            // A missing file, or XML that fails to deserialize, leaves settings as passed in, so
            // callers keep their defaults; errors opening an existing file are not caught here.
            if (File.Exists(fileName))
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
                {
                    try
                    {
                        settings = (T)serializer.Deserialize(fs);
                    }
                    catch
                    {
                        // ignored
                    }
                }
            }
        }

        public void Save(T settings)
        {
            // FileMode.Create truncates an existing file, and serialization errors propagate to
            // the caller.
            using (var fs = new FileStream(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, SettingsFileName), FileMode.Create))
            {
                var serializer = new XmlSerializer(typeof(T));
                serializer.Serialize(fs, settings);
            }
        }
    }
}
