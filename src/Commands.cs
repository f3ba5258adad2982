/*
 * Defines the command-line argument shapes for each action, plus the transform command. That
 * command gathers settings from environment variables and an optional dotenv file, turns each key
 * into a placeholder in the chosen template syntax, and rewrites every matching template file
 * under a directory into a sibling output file. Factory converts the raw TransformArgs strings
 * into typed values, and then the constructor validates the directory and the dotenv file. Run
 * builds the placeholder dictionary, picks a transformer and writes each result.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using PowerArgs;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Text;

// https://github.com/servicestack/ServiceStack

namespace confc
{
    public enum CommandType
    {
        Unknown,
        Transform,
        Merge,
        DotEnv
    }
    
    [ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
    public class TransformArgs 
    {
        [ArgDescription("DotEnv file, will be loaded if exist")]
        [ArgShortcut("env")]
        [ArgShortcut("e")]
        public string DotEnv { get; set; }
        /// <summary>
        /// Kept as text; Factory treats only 1, true or on, in any letter case, as true.
        /// </summary>
        [ArgDescription("Throw exception if the DotEnv does not exists")]
        [ArgShortcut("envt")]
        public string DotEnvThrowIfNotExists { get; set; }

        /// <summary>
        /// PowerArgs prompts for this value when it is missing and checks that the directory
        /// exists; the constructor checks again.
        /// </summary>
        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Target path to search after templates to convert")]
        [ArgExistingDirectory]
        [ArgShortcut("p")]
        public string Path { get; set; }

        [ArgDescription("Search pattern (default:[" + Defaults.SearchPattern + "])")]
        [ArgShortcut("search")]
        [ArgShortcut("s")]
        public string Pattern { get; set; }

        [ArgDescription("Extension")]
        [ArgShortcut("ext")]
        public string Extension { get; set; }

        /// <summary>
        /// Parsed by name in Factory. An empty or unrecognised value falls back to Default, the
        /// double-brace syntax.
        /// </summary>
        [ArgDescription("Template type (Default(double)|Single|Double|OctopusDeploy|Go|Handlebars)")]
        [ArgShortcut("tmpl")]
        [ArgShortcut("t")]
        public string Template { get; set; }
        
        /// <summary>
        /// An empty value falls back to app in the constructor.
        /// </summary>
        [ArgDescription("Environment tier (default:[" + Defaults.EnvironmentTier + "])")]
        [ArgShortcut("prefix")]
        public string Tier { get; set; }
        
        [ArgDescription("Write with dotenv delimeter (default:[" + Defaults.DotEnvDelimeter + "])")]
        [ArgShortcut("delimeter")]
        [ArgShortcut("d")]
        public string DotEnvDelimeter { get; set; }

        /// <summary>
        /// Encoding used to read the template files; EncodingTarget is used for the written output.
        /// </summary>
        [ArgDescription("File encoding (default:[Encoding.Default])")]
        [ArgShortcut("encs")]
        [ArgShortcut("es")]
        public string EncodingSource { get; set; }

        [ArgDescription("File encoding (default:[Encoding.Default])")]
        [ArgShortcut("enct")]
        [ArgShortcut("et")]
        public string EncodingTarget { get; set; }        
    }

    internal class TransformerCommand : CommandBase
    {
        public string DotEnv { get; private set; }
        public string SearchPattern { get; private set; }
        public string Extension { get; private set; }
        public TranformerTemplate Template { get; private set; }

        /// <summary>
        /// Private, so construction goes through Factory. The tier handed to the base class is
        /// already defaulted to app. Throws if path is not a directory. A missing dotenv file is
        /// ignored and leaves DotEnv null, unless dotEnvThrowIfNotExists is set.
        /// </summary>
        private TransformerCommand(
            string path, 
            string searchPattern, 
            string extension, 
            TranformerTemplate template, 
            string tier,
            string dotEnv, 
            string dotEnvDelimeter,
            string encodingSource,
            string encodingTarget,
            bool dotEnvThrowIfNotExists = false)
            : base(path, dotEnvDelimeter, tier.IsNullOrEmpty() ? Defaults.EnvironmentTier : tier, encodingSource, encodingTarget)
        {
            if (!Directory.Exists(path))
                throw new FileNotFoundException("Directory not found {0}".Fmt(path), path);

            DotEnv = null;
            if (dotEnv.IsNullOrEmpty()) { 
                Logger.Debug("DotEnv is null/empty");
            } 
            else 
            {
                if (File.Exists(dotEnv)) {
                    DotEnv = dotEnv;
                    Logger.DebugFormat("DotEnv [{0}] enabled", dotEnv);
                }
                else {
                    if (dotEnvThrowIfNotExists) {
                        throw new FileNotFoundException("Cannot find {0}".Fmt(dotEnv), dotEnv);
                    }
                    Logger.DebugFormat("DotEnv [{0}] does not exists", dotEnv);
                }
            }

            // Empty values fall back to the *.template search pattern and the .config extension.
            SearchPattern = searchPattern.IsNullOrEmpty() ? Defaults.SearchPattern : searchPattern;
            Extension = extension.IsNullOrEmpty() ? Defaults.Extension : extension;
            Template = template;
        }

        public static TransformerCommand Factory(TransformArgs transformArgs)
        {
            return new TransformerCommand(
                transformArgs.Path, 
                transformArgs.Pattern, 
                transformArgs.Extension, 
                transformArgs.Template.ToEnumOrDefault(TranformerTemplate.Default),
                transformArgs.Tier, 
                transformArgs.DotEnv, 
                transformArgs.DotEnvDelimeter,
                transformArgs.EncodingSource,
                transformArgs.EncodingTarget,
                !transformArgs.DotEnvThrowIfNotExists.IsNullOrEmpty() && Regex.IsMatch(transformArgs.DotEnvThrowIfNotExists, "^(1|true|on)$", RegexOptions.IgnoreCase));
        }

        /// <summary>
        /// Reads settings once, then searches Path and all of its subdirectories. If no files
        /// match, nothing is written.
        /// </summary>
        public void Run()
        {
            var settings = GetSettings();
            var kv = AsDictionary(settings);

            Logger.DebugFormat("Keys: [{0}]", kv.Keys.ToList().SerializeAndFormat());
            Logger.InfoFormat("Search after files in [{0}] with pattern [{1}]", Path, SearchPattern);

            var files = Directory.GetFiles(Path, SearchPattern, SearchOption.AllDirectories);
            if (files.Any()) { 
                
                var tf = GetTransformer();
                foreach (var f in files)
                {
                    var src = new FileInfo(f);
                    var content = tf.Transform(src, kv);
                    var target = AsFile(src);

                    // An existing output file is deleted before writing, so output from earlier
                    // runs is replaced.
                    if (File.Exists(target)) File.Delete(target);
                    Logger.InfoFormat("Transform [{0}] ({1}) to [{2}] ({3})", f, EncodingSource, target, EncodingTarget);
                    File.WriteAllText(target, content, EncodingTarget);
                }
            }
        }
        /// <summary>
        /// Only Handlebars gets the Handlebars engine; every other template uses literal
        /// placeholder replacement.
        /// </summary>
        private ITransformer GetTransformer()
        {
            switch (Template)
            {
                case TranformerTemplate.Handlebars:
                    return new TransformHandlebars(EncodingSource);
                default:
                    return new TransformReplaceKeyValue(EncodingSource);
            }            
        }
        /// <summary>
        /// AsKey wraps each key before insertion, so the dictionary maps placeholder text to a
        /// value. If a key occurs twice, the first value read is kept.
        /// </summary>
        private Dictionary<string, string> AsDictionary(IAppSettings settings)
        {
            var kv = new Dictionary<string, string>();

            foreach (var key in settings.GetAllKeys()) {    
            
                var keyTemplate = AsKey(key);
                
                if (!kv.ContainsKey(keyTemplate))
                {
                    kv.Add(keyTemplate, settings.GetString(key));
                }
            }

            return kv;
        }
        /// <summary>
        /// When a dotenv file is set, environment variables are listed ahead of it in
        /// MultiAppSettings, which consults its sources in that order.
        /// </summary>
        protected override IAppSettings GetSettings()
        {
            return DotEnv != null
                ? new MultiAppSettings(
                    EnvironmentVariableSettings(),
                    DotEnvSettings(DotEnv))
                : EnvironmentVariableSettings();
        }
        /// <summary>
        /// Strips the source extension and appends Extension only if no dot remains. For example,
        /// web.config.template becomes web.config, while app.template becomes app.config; both are
        /// placed in the source's directory.
        /// </summary>
        private string AsFile(FileInfo src)
        {                
            var filename = src.Name.Replace(src.Extension, "");
            if (!filename.Contains(".")) filename += Extension;
            return src.DirectoryName + Defaults.PathSeperator + filename;
        }
        /// <summary>
        /// Builds the placeholder text a template must contain. For key HOST: Single gives {HOST},
        /// Default gives {{HOST}}, OctopusDeploy gives #{HOST}, Go gives {.HOST}, and Handlebars
        /// gives the bare HOST because Handlebars adds its own braces. Double shares Default's
        /// value, so the Default case covers it too.
        /// </summary>
        private string AsKey(string key)
        {
            switch (Template)
            {
                case TranformerTemplate.Single:
                    return "{" + key + "}";
                case TranformerTemplate.Default:
                    return "{{" + key + "}}";
                case TranformerTemplate.OctopusDeploy:
                    return "#{" + key + "}";
                case TranformerTemplate.Go:
                    return "{." + key + "}";
                case TranformerTemplate.Handlebars:
                    return key;
                default:
                    return "{{" + key + "}}";
            }
        }
    }
    [ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
    public class MergeArgs
    {
        /// <summary>
        /// One or more dotenv files separated by commas or semicolons; MergeCommand splits the
        /// list.
        /// </summary>
        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Source files (use ,; as delimeter)")]
        [ArgShortcut("source")]
        [ArgShortcut("s")]
        public string Sources { get; set; }

        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Target file")]
        [ArgShortcut("target")]
        [ArgShortcut("p")]
        [ArgShortcut("t")]
        public string Path { get; set; }

        /// <summary>
        /// Lets a later file's value replace an earlier one for the same key instead of failing.
        /// </summary>
        [ArgDescription("Force merge keys")]
        public bool Force { get; set; }

        [ArgDescription("Write with delimeter")]
        public string Delimeter { get; set; }

        /// <summary>
        /// Prefixed to every merged key.
        /// </summary>
        [ArgDescription("Environment tier")]
        [ArgShortcut("prefix")]
        public string Tier { get; set; }

        [ArgDescription("File encoding")]
        public string Encoding { get; set; }
    }

    [ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
    public class EnvArgs
    {
        /// <summary>
        /// File that the environment variables are written to.
        /// </summary>
        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Target file")]
        [ArgShortcut("target")]
        [ArgShortcut("p")]
        [ArgShortcut("t")]
        public string Path { get; set; }

        [ArgDescription("Write with delimeter")]
        public string Delimeter { get; set; }

        [ArgDescription("Environment tier")]
        [ArgShortcut("prefix")]
        public string Tier { get; set; }

        [ArgDescription("File encoding")]
        public string Encoding { get; set; }
    }

    [ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
    public class JsonToEnvArgs
    {
        /// <summary>
        /// Must deserialize to a flat object whose values are strings.
        /// </summary>
        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Source json file")]
        [ArgShortcut("s")]
        public string Source { get; set; }

        [ArgRequired(PromptIfMissing = true)]
        [ArgDescription("Target file")]
        [ArgShortcut("target")]
        [ArgShortcut("p")]
        [ArgShortcut("t")]
        public string Path { get; set; }

        /// <summary>
        /// Replace a repeated key's value instead of failing.
        /// </summary>
        [ArgDescription("Force merge keys")]
        public bool Force { get; set; }

        [ArgDescription("Write with delimeter")]
        public string Delimeter { get; set; }

        /// <summary>
        /// Prefixed to every key read from the JSON.
        /// </summary>
        [ArgDescription("Environment tier")]
        [ArgShortcut("prefix")]
        public string Tier { get; set; }

        [ArgDescription("File encoding")]
        public string Encoding { get; set; }
    }
}
