/*
 * Entry point: sets up console logging, then passes the arguments to PowerArgs. PowerArgs maps the
 * first argument to one of the Commands action methods by name and binds the rest to that action's
 * argument class.
 */
using PowerArgs;
using ServiceStack.Logging;

namespace confc
{
    [ArgExceptionBehavior(ArgExceptionPolicy.StandardExceptionHandling)]
    class Commands
    {
        /// <summary>
        /// Each action builds its command through a Factory and runs it at once.
        /// </summary>
        [ArgActionMethod]
        [ArgDescription("Transform template to config")]
        public void Transform (TransformArgs args)
        {
            TransformerCommand.Factory(args).Run();
        }
        [ArgActionMethod]
        [ArgDescription("Transform env files to target env file")]
        public void Merge(MergeArgs args)
        {
            MergeCommand.Factory(args).Run();
        }
        [ArgActionMethod]
        [ArgDescription("Transform env variables to env file")] 
        public void Env (EnvArgs args)
        {
            DotEnvCommand.Factory(args).Run();
        }
        [ArgActionMethod]
        [ArgDescription("Transform json variables to env file")]
        public void Json (JsonToEnvArgs args)
        {
            JsonToEnvCommand.Factory(args).Run();
        }
    }
    class Program
    {
        static void Main(string[] args)
        {
            // Logging must be configured before any command is built, because CommandBase fetches
            // its logger in the constructor.
            LogManager.LogFactory =  new ConsoleLogFactory(true);
            Args.InvokeAction<Commands>(args);
        }
    }
}
