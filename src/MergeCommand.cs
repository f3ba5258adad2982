/*
 * Merges several dotenv files into one. The constructor splits the source list, LoadSettings reads
 * each file in order with the shared delimiter and prefixes its keys with the tier, and Run writes
 * the combined keys with MakeFile. Duplicate keys across files are an error unless Force lets
 * later files win. Any missing file aborts the whole merge before anything is written.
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

    internal class MergeCommand : CommandBase
    {
        public List<string> Sources { get; set; }
        public bool Force { get; set; }
        
        public MergeCommand(string source, string path, string delimiter, bool force, string tier, string encodingTarget)
            : base(path, delimiter, tier, null, encodingTarget)
        {
            // The list is split once, at construction, and LoadSettings walks it in this order.
            Sources = AsExploded(source);
            Force = force;
        }
        public static MergeCommand Factory(MergeArgs args)
        {
            return new MergeCommand(args.Sources, args.Path, args.Delimeter, args.Force, args.Tier, args.Encoding);
        }
        public void Run()
        {
            IAppSettings settings = GetSettings();
            MakeFile(settings, Path, Delimeter, EncodingTarget);
        }
        protected override IAppSettings GetSettings()
        {
            var data = LoadSettings();

            // Having no keys, including when the source list is empty, throws instead of writing
            // an empty file.
            return data.Any() ? new DictionarySettings(data) : throw new Exception("Cannot make settings by sources [{0}]".Fmt(Sources.SerializeAndFormat()));
        }
        private Dictionary<string, string> LoadSettings()
        {
            var dict = new Dictionary<string, string>();

            foreach (var f in Sources)
            {
                if (File.Exists(f))
                {
                    Logger.DebugFormat("Loading {0}", f);
                    // Source files are parsed with the same delimiter used for the output.
                    var filesettings = new TextFileSettings(f, Delimeter);

                    if (Logger.IsDebugEnabled) Logger.DebugFormat("Loaded: [{0}] with [{1}]", f, filesettings.GetAllKeys().SerializeAndFormat());

                    foreach (var key in filesettings.GetAllKeys().OrderBy(i => i))
                    {
                        // With tier app_ and key HOST the merged key is app_HOST; a null tier adds
                        // nothing.
                        var k = Tier + key;
                        
                        if (dict.ContainsKey(k))
                        {
                            // With Force, a later file's value replaces the earlier one. If a.env
                            // and b.env both hold HOST, the value from b.env wins.
                            if (Force)
                            {
                                dict[k] = filesettings.GetString(key);
                            }
                            else
                            {
                                throw new Exception("Key [{0}] in [{1}] allready exists as [{2}]"
                                    .Fmt(k, f, filesettings.GetString(key)));
                            }
                        }
                        else 
                        {
                            dict
                                .Add(k, filesettings.GetString(key));
                        }
                    }
                }
                else
                {
                    throw new FileNotFoundException("File not found {0}".Fmt(f), f);
                }
            }
            return dict;
        }
        /// <summary>
        /// Comma takes priority over semicolon, so a,b;c gives a and b;c. Entries are not trimmed,
        /// so a, b keeps the leading space in the second path.
        /// </summary>
        private List<string> AsExploded(string source)
        {
            if (source.IsNullOrEmpty()) return new List<string>();
            if (source.Contains(",")) return source.Split(',').ToList();
            if (source.Contains(";")) return source.Split(';').ToList();
            return new[] {source}.ToList();
        }
    }
}
