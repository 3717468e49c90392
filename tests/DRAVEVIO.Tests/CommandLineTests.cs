/*
 * Starts the built console program under mono and checks two behaviours: its help text and its
 * message for a missing project file. A third test checks the switch parser in-process.
 * RunCommandLine takes the build configuration from this test project's own output folder. It
 * climbs to the folder holding DRAVEVIO.sln and builds the exe path from the 003_DRAVEVIO
 * project's net48 output for the same configuration. It returns the exit code with standard output
 * and error joined.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

namespace DRAVEVIO.Tests
{
    /// <summary>
    /// Runs the built console program under Mono, as the README starts it.
    /// </summary>
    public class CommandLineTests
    {
        private static (int ExitCode, string Output) RunCommandLine(params string[] arguments)
        {
            // bin/<Configuration>/net10.0 of this test project names the configuration that was built.
            var output = new DirectoryInfo(System.AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            // BaseDirectory ends in a separator, which is trimmed above so the DirectoryInfo names
            // the framework folder; for bin/Debug/net10.0 the parent's name is "Debug".
            string configuration = output.Parent.Name;
            var root = output;
            // If no ancestor holds the solution file, Parent becomes null and the loop ends in an
            // exception.
            while (!File.Exists(Path.Combine(root.FullName, "DRAVEVIO.sln")))
                root = root.Parent;
            string exe = Path.Combine(root.FullName, "003_DRAVEVIO", "bin", configuration, "net48", "APTCommandLine.exe");

            var start = new ProcessStartInfo("mono") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(exe);
            foreach (string argument in arguments)
                start.ArgumentList.Add(argument);
            using var process = Process.Start(start);
            // Output comes first, then error text, so the assertions search both streams at once.
            string text = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, text);
        }

        [Fact]
        public void HelpShowsTheVersionAndOptions()
        {
            var (exitCode, output) = RunCommandLine("-h");
            Assert.Equal(0, exitCode);
            // Matches the title followed by a three-part version, e.g. "Packaging Tool CLI
            // (1.2.3".
            Assert.Matches(@"Packaging Tool CLI \(\d+\.\d+\.\d+", output);
            Assert.Contains("-projectfilename", output);
        }

        [Fact]
        public void SwitchTakesOneOrTwoDashesOrASlash()
        {
            var arguments = new RWSignTool.CmdLineArguments();
            arguments.AddSwitches(new[] { "out:", "in:", "v" });
            // Switch names ending in ':' take the next argument as value and "v" becomes "true";
            // the prefixes "--", "-" and "/" all work, and the unclaimed "1abc" lands in
            // RemainingArgs.
            arguments.Parse(new[] { "--out", "a.xml", "-in", "b.xml", "/v", "1abc" });
            Assert.Equal("a.xml", arguments["out"]);
            Assert.Equal("b.xml", arguments["in"]);
            Assert.Equal("true", arguments["v"]);
            Assert.Equal(new[] { "1abc" }, arguments.RemainingArgs);
        }

        [Fact]
        public void MissingProjectFileIsReported()
        {
            var (exitCode, output) = RunCommandLine("-projectfilename:/no/such/project.rpkproj");
            // A missing project file still exits with 0; only the message shows the failure.
            Assert.Equal(0, exitCode);
            Assert.Contains("Given project file /no/such/project.rpkproj doesn't exist", output);
        }
    }
}
