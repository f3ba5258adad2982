/*
 * Dumps the process environment variables, read through the tier, into a dotenv file at Path using
 * MakeFile.
 */
using System.IO;
using ServiceStack;
using ServiceStack.Configuration;
using ServiceStack.Text;

namespace confc
{
    internal class DotEnvCommand : CommandBase
    {
        /// <summary>
        /// No source encoding is passed because nothing is read from a file. An empty tier reaches
        /// EnvironmentVariableSettings as null and becomes app there.
        /// </summary>
        public DotEnvCommand(
            string path, 
            string delimiter, 
            string tier,
            string encodingTarget)
            : base(path, delimiter, tier, null, encodingTarget)
        {
            
        }

        public static DotEnvCommand Factory(EnvArgs args)
        {
            return new DotEnvCommand(args.Path, args.Delimeter, args.Tier, args.Encoding);
        }

        public void Run()
        {
            var settings = GetSettings();
            MakeFile(settings, Path, Delimeter, EncodingTarget);            
        }

        protected override IAppSettings GetSettings()
        {
            return EnvironmentVariableSettings();
        }
    }
}
