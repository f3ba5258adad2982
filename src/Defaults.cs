/*
 * Fallback values shared by the argument descriptions and the commands.
 */
using ServiceStack.Text;

namespace confc
{    
    public class Defaults
    {
        public const string SearchPattern = "*.template";
        public const string Extension     = ".config";
        public const string EnvironmentTier   = "app";
        public const string DotEnvDelimeter = "=";

        /// <summary>
        /// Computed on first use and then cached: / on Unix, otherwise a backslash.
        /// </summary>
        private static string _pathSeperator;
        public static string PathSeperator => 
            _pathSeperator ?? (_pathSeperator = Env.IsUnix ? "/" : "\\");
    }
}
