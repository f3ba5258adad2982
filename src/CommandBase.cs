/*
 * Shared base for the commands: the constructor turns raw argument strings into a path, delimiter,
 * tier and encodings, each subclass supplies its settings through GetSettings, and MakeFile writes
 * any settings out as a sorted dotenv-style key/value file. EnvironmentVariableSettings and
 * DotEnvSettings are the two readers that subclasses combine.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Logging;
using ServiceStack.Text;

namespace confc
{
    internal abstract class CommandBase
    {
        public string Path { get; private set; }
        public string Delimeter { get; private set; }
        public string Tier { get; private set; }
        public Encoding EncodingSource { get; private set; }
        public Encoding EncodingTarget { get; private set; }
        protected readonly ILog Logger;
        protected abstract IAppSettings GetSettings();

        protected CommandBase(string path, string delimiter, string tier, string encodingSource, string encodingTarget)
        {
            Path = path;
            // An empty delimiter falls back to "=". Both dotenv reading and MakeFile's output
            // depend on this value.
            Delimeter = delimiter.IsNullOrEmpty() ? Defaults.DotEnvDelimeter : delimiter;
            // An empty tier becomes null so callers can apply their own default. String
            // concatenation with a null tier then adds no prefix.
            Tier = tier.IsNullOrEmpty() ? null : tier;
            // An unrecognised encoding name makes Encoding.GetEncoding throw, so a bad argument
            // fails during construction.
            EncodingSource = encodingSource.IsNullOrEmpty() ? Encoding.Default : Encoding.GetEncoding(encodingSource);
            EncodingTarget = encodingTarget.IsNullOrEmpty() ? Encoding.Default : Encoding.GetEncoding(encodingTarget);

            Logger = LogManager.GetLogger(this.GetType());
        }
        protected IAppSettings EnvironmentVariableSettings()
        {
            return new EnvironmentVariableSettings()
            {
                Tier = Tier ?? Defaults.EnvironmentTier
            };
        }
        /// <summary>
        /// Returns null rather than an empty source when the file is missing, so callers must check
        /// the result. An explicit path takes precedence over Path.
        /// </summary>
        protected IAppSettings DotEnvSettings(string path = null)
        {
            return File.Exists(path ?? Path) 
                ? new TextFileSettings(path ?? Path, Delimeter)
                : null;
        }
        /// <summary>
        /// Writes one line per key in sorted order and overwrites any existing file. For example,
        /// key HOST with value db and delimiter = gives the line HOST=db. The ContainsKey guard
        /// keeps only the first value if a key is listed twice.
        /// </summary>
        protected void MakeFile(IAppSettings settings, string path, string delimeter, Encoding encoding)
        {
            var kv = new Dictionary<string, string>();

            foreach (var key in settings.GetAllKeys().OrderBy(i => i))
            {
                if (!kv.ContainsKey(key))
                {
                    kv.Add(key, settings.GetString(key));
                }
            }
            
            if (Logger.IsDebugEnabled) Logger.DebugFormat("Keys: [{0}]", kv.Keys.ToList().SerializeAndFormat());
            
            var sb = new StringBuilder();
            foreach (var s in kv)
            {                
                sb.AppendLine(s.Key + delimeter +  s.Value);
            }

            Logger.InfoFormat("Create a dotenv to [{0}] with delimeter [{1}] with encodingTarget [{2}]", path, delimeter, encoding);
            File.WriteAllText(path, sb.ToString(), encoding);
        }
    }
}
