// Stand-in for ServiceStack.Configuration (packages ServiceStack.Interfaces and ServiceStack.Common),
// which no registry here serves: only the settings members that src/ calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace ServiceStack.Configuration
{
    /// <summary>
    /// EnvironmentVariableSettings in this stub copies the environment once, when it is built, so
    /// variables set later are not seen. ServiceStack's version reads each variable when it is
    /// asked for.
    /// </summary>
    public interface IAppSettings
    {
        List<string> GetAllKeys();
        string GetString(string name);
    }

    public class DictionarySettings : IAppSettings
    {
        private readonly Dictionary<string, string> map;

        /// <summary>
        /// When set, GetString(name) gives the value of "Tier.name" where that key exists.
        /// </summary>
        public string Tier { get; set; }

        public DictionarySettings(Dictionary<string, string> map)
        {
            this.map = map;
        }

        public List<string> GetAllKeys() => map.Keys.ToList();

        public string GetString(string name)
        {
            if (Tier != null && map.TryGetValue(Tier + "." + name, out var tierValue)) return tierValue;
            return map.TryGetValue(name, out var value) ? value : null;
        }
    }

    public class EnvironmentVariableSettings : DictionarySettings
    {
        public EnvironmentVariableSettings()
            : base(Environment.GetEnvironmentVariables().Cast<DictionaryEntry>()
                .ToDictionary(e => (string)e.Key, e => (string)e.Value)) { }
    }

    public class TextFileSettings : DictionarySettings
    {
        public TextFileSettings(string path, string delimiter)
            : base(File.ReadAllText(path).ParseKeyValueText(delimiter)) { }
    }

    public class MultiAppSettings : IAppSettings
    {
        private readonly IAppSettings[] appSettings;

        public MultiAppSettings(params IAppSettings[] appSettings)
        {
            this.appSettings = appSettings;
        }

        public List<string> GetAllKeys() => appSettings.SelectMany(s => s.GetAllKeys()).Distinct().ToList();

        public string GetString(string name) => appSettings.Select(s => s.GetString(name)).FirstOrDefault(v => v != null);
    }
}
