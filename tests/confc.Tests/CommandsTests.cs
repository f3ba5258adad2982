/*
 * Runs each confc command (transform, merge, env and json) with a real argument array, the way
 * Program.Main does, against files in a temporary directory. Commands write real files, which the
 * assertions then read. Write creates input files, including any nested folders. Read returns
 * output with Windows line endings turned into "\n", so the expected strings hold on any platform.
 * Error cases check both the exception that reaches the test and that no target file was left
 * behind.
 */
using System;
using System.IO;
using PowerArgs;
using Xunit;

namespace confc.Tests
{
    /// <summary>
    /// Drives each command as Program.Main does. All tests sit in one class, so the ones that set
    /// environment variables never run at the same time.
    /// </summary>
    public class CommandsTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets a fresh directory, which
        /// Dispose deletes with everything in it.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("confc").FullName;

        /// <summary>
        /// PowerArgs parses the array and calls the matching action on Commands. The tests expect
        /// exceptions from an action to reach them unwrapped.
        /// </summary>
        private static void Run(params string[] args) => Args.InvokeAction<Commands>(args);

        private string Write(string name, string content)
        {
            var path = Path.Combine(dir, name);
            // Makes folders such as tpl/sub before writing a template into them.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        private string Read(string name) => File.ReadAllText(Path.Combine(dir, name)).Replace("\r\n", "\n");

        public void Dispose() => Directory.Delete(dir, true);

        [Fact]
        public void Transform_FillsEachTemplateBesideIt_EnvironmentBeforeFile_TierBeforePlain()
        {
            Environment.SetEnvironmentVariable("CONFC_T_DB", "envdb");
            Environment.SetEnvironmentVariable("CONFC_T_PORT", "plain");
            // Tier-prefixed variable. The expected port=6543 shows it beats both the plain
            // variable and the file's 5432.
            Environment.SetEnvironmentVariable("app.CONFC_T_PORT", "6543");
            Write("tpl/web.template", "db={{CONFC_T_DB}} user={{CONFC_T_USER}}");
            Write("tpl/sub/app.config.template", "port={{CONFC_T_PORT}}");
            var env = Write(".env", "CONFC_T_DB=fromfile\nCONFC_T_USER=alice\nCONFC_T_PORT=5432\n");

            Run("transform", "-p", Path.Combine(dir, "tpl"), "-e", env);

            // DB comes from the environment (envdb beats fromfile); USER is set only in the file,
            // so alice fills it.
            Assert.Equal("db=envdb user=alice", Read("tpl/web.config"));
            // The output sits beside its template in the subfolder, named without the .template
            // ending.
            Assert.Equal("port=6543", Read("tpl/sub/app.config"));
        }

        [Fact]
        public void Transform_FillsEachPlaceholderStyle()
        {
            var env = Write(".env", "CONFC_K=v\n");
            // Each pass rewrites the same template, so every run overwrites o.config and checks
            // only that style's result.
            foreach (var (style, template) in new[] {
                ("Single", "{CONFC_K}"), ("OctopusDeploy", "#{CONFC_K}"), ("Go", "{.CONFC_K}"), ("Handlebars", "{{CONFC_K}}") })
            {
                Write("tpl/o.template", "k=" + template);
                Run("transform", "-p", Path.Combine(dir, "tpl"), "-e", env, "-t", style);
                Assert.Equal("k=v", Read("tpl/o.config"));
            }
        }

        [Fact]
        public void Transform_MissingDotEnv_IsPassedOver_UnlessThrowIsAsked()
        {
            Write("tpl/o.template", "x");
            var missing = Path.Combine(dir, "missing.env");

            // Without -envt the missing file is passed over, and a template with no placeholders
            // is copied unchanged.
            Run("transform", "-p", Path.Combine(dir, "tpl"), "-e", missing);
            Assert.Equal("x", Read("tpl/o.config"));

            var e = Assert.Throws<FileNotFoundException>(() =>
                Run("transform", "-p", Path.Combine(dir, "tpl"), "-e", missing, "-envt", "true"));
            Assert.Contains("Cannot find", e.Message);
        }

        [Fact]
        public void Merge_JoinsFilesSortedWithTierPrefix()
        {
            var a = Write("a.env", "B=2\nA=1\n");
            var b = Write("b.env", "C=3\n");

            // Sources are split on ';' here and on ',' in the next test. Output is sorted by key:
            // A=1 comes first, though the file lists B first.
            Run("merge", "-s", a + ";" + b, "-t", Path.Combine(dir, "out.env"), "-prefix", "X_");

            Assert.Equal("X_A=1\nX_B=2\nX_C=3\n", Read("out.env"));
        }

        [Fact]
        public void Merge_RepeatedKeyNeedsForce_LastFileWins_MissingSourceThrows()
        {
            var a = Write("a.env", "A=1\n");
            var b = Write("b.env", "A=2\n");
            var target = Path.Combine(dir, "out.env");

            // Both files define A, so without -force the command throws, naming the key as [A],
            // before any target is written.
            var e = Assert.Throws<Exception>(() => Run("merge", "-s", a + "," + b, "-t", target));
            Assert.Contains("[A]", e.Message);
            Assert.False(File.Exists(target));

            Run("merge", "-s", a + "," + b, "-t", target, "-force");
            // With -force the later file wins: b.env's 2 replaces a.env's 1.
            Assert.Equal("A=2", Read("out.env").Trim());

            Assert.Throws<FileNotFoundException>(() =>
                Run("merge", "-s", a + "," + Path.Combine(dir, "none.env"), "-t", target));
        }

        [Fact]
        public void Env_WritesVariables_ReadUnderDefaultTier()
        {
            Environment.SetEnvironmentVariable("CONFC_E_FOO", "bar");
            Environment.SetEnvironmentVariable("app.CONFC_E_FOO", "baz");

            // No tier is passed, yet the expected value is baz, taken from app.CONFC_E_FOO.
            Run("env", "-t", Path.Combine(dir, "e.env"));

            // A "\n" is put in front so that the line still matches if it is the first in the
            // file.
            Assert.Contains("\nCONFC_E_FOO=baz\n", "\n" + Read("e.env"));
        }

        [Fact]
        public void Json_WritesSortedFileWithTierPrefix()
        {
            var source = Write("c.json", "{\"PORT\":\"5432\",\"DB\":\"main\"}");

            // DB is written before PORT, the reverse of the source order, and each key gets the P_
            // prefix.
            Run("json", "-s", source, "-t", Path.Combine(dir, "j.env"), "-prefix", "P_");

            Assert.Equal("P_DB=main\nP_PORT=5432\n", Read("j.env"));
        }

        [Fact]
        public void Json_EmptyObjectOrMissingFile_Throws_AndWritesNothing()
        {
            var target = Path.Combine(dir, "j.env");

            // An empty object gives a plain Exception, and the target is never created.
            Assert.Throws<Exception>(() => Run("json", "-s", Write("e.json", "{}"), "-t", target));
            Assert.False(File.Exists(target));

            Assert.Throws<FileNotFoundException>(() => Run("json", "-s", Path.Combine(dir, "none.json"), "-t", target));
        }
    }
}
