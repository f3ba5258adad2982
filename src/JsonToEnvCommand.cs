/*
 * Converts a JSON object of string values into a dotenv file. LoadSettings reads the file and
 * prefixes the keys, GetSettings wraps them for MakeFile, and Run writes the result to Path. A
 * missing file, a document that does not deserialize to a dictionary, and an empty object all end
 * in an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Text;

namespace confc
{
    internal class JsonToEnvCommand : CommandBase
    {
        public string Source { get; set; }
        public bool Force { get; set; }
        /// <summary>
        /// No source encoding is passed, so the JSON is read with the default encoding that
        /// CommandBase sets.
        /// </summary>
        public JsonToEnvCommand(string source, string path, string delimiter, bool force, string tier, string encodingTarget)
            : base(path, delimiter, tier, null, encodingTarget)
        {
            Source = source;
            Force = force;
        }

        public static JsonToEnvCommand Factory(JsonToEnvArgs args)
        {
            return new JsonToEnvCommand(args.Source, args.Path, args.Delimeter, args.Force, args.Tier, args.Encoding);
        }
        public void Run()
        {
            var settings = GetSettings();
            MakeFile(settings, Path, Delimeter, EncodingTarget);     
        }

        protected override IAppSettings GetSettings()
        {
            var data = LoadSettings();

            // An empty dictionary throws rather than producing an empty output file.
            return data.Any() ? new DictionarySettings(data) : throw new Exception("Cannot make settings by sources [{0}]".Fmt(Source));
        }

        private Dictionary<string, string> LoadSettings()
        {
            var dict = new Dictionary<string, string>();

            if (File.Exists(Source))
            {
                Logger.DebugFormat("Loading {0}", Source);                
            
                var json = File.ReadAllText(Source, EncodingSource).FromJson<Dictionary<string, string>>();

                if (json == null) throw new NullReferenceException("Cannot convert [{0}] to a dictionary".Fmt(Source));

                if (Logger.IsDebugEnabled) Logger.DebugFormat("Loaded: [{0}] with [{1}]", Source, json.Keys.ToList().SerializeAndFormat());

                // Entries are taken in key order and each key gets the tier prefix. With tier app_
                // and key HOST the stored key is app_HOST; with no tier the key is unchanged.
                foreach (var entry in json.OrderBy(i => i.Key))
                {
                    var k = Tier + entry.Key;
                    
                    // A key that is already present is overwritten when Force is set; otherwise it
                    // aborts the load.
                    if (dict.ContainsKey(k))
                    {
                        if (Force)
                        {
                            dict[k] = entry.Value;
                        }
                        else
                        {
                            throw new Exception("Key [{0}] in [{1}] allready exists as [{2}]"
                                .Fmt(k, Source, entry.Value));
                        }
                    }
                    else 
                    {
                        dict.Add(k, entry.Value);
                    }
                }
            }
            else
            {
                throw new FileNotFoundException("File not found {0}".Fmt(Source), Source);
            }

            return dict;
        }
    }
}
