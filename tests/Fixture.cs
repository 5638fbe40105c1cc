/*
 * Builds a throwaway workspace on disk and runs the VsHost program over it as a separate mono
 * process, so tests see the package only through what VsHost prints. The constructor writes the
 * sources, an empty module folder, a doc page and a one-project solution. Host starts VsHost with
 * an install folder beside Root, feeds it the canned answers and collects its output. Explorer
 * adds the solution and runs CmdidWsView ahead of the given commands. The assembly-wide attribute
 * makes tests run one at a time.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using QuavaNex.VisualStudio.CATWSViewBase;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuavaNex.VisualStudio.Tests
{
    /// <summary>
    /// A workspace of two frameworks and three modules, with one good and one broken source, in a
    /// fresh folder; and VsHost, the start, run on it.
    /// </summary>
    public sealed class Workspace
    {
        /// <summary>
        /// Eight hex digits of a new GUID keep each workspace folder apart; Home and the install
        /// folder are siblings of Root, named Root plus .home and .install.
        /// </summary>
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "ws" + Guid.NewGuid().ToString("N").Substring(0, 8));
        public string Home => Path.Combine(Root + ".home");
        public string Solution => Path.Combine(Root, "ToolsData", "17.0", "ws.sln");
        public string Shape => Path.Combine(Root, "FwA", "ModA.m", "src", "Shape.cpp");
        public string Header => Path.Combine(Root, "FwA", "PublicInterfaces", "Shape.h");

        public Workspace()
        {
            Write("FwA/PublicInterfaces/Shape.h", "#define ExportedByFwA\n#ifndef SHAPE_H\n#define SHAPE_H\nclass Point;\n\nclass ExportedByFwA Shape\n{\npublic:\n  int Area();\n};\n#endif\n");
            Write("FwA/ModA.m/src/Shape.cpp", "#include \"Shape.h\"\n\nint Shape::Area()\n{\n  return 1;\n}\n\nint Other()\n{\n  return 2;\n}\n");
            Write("FwB/ModB.m/src/Bad.cpp", "int f()\n{\n  return undefined_name;\n}\n");
            Directory.CreateDirectory(Path.Combine(Root, "FwB", "ModC.m"));
            Write("intel_a/doc/Shape.html", "<html>Shape: the base of all shapes</html>");
            Write("ToolsData/17.0/ws.sln", "Project(\"{8BC9}\") = \"ModA.m\", \"ModA.m.vcxproj\", \"{1}\"\nEndProject\n");
            Directory.CreateDirectory(Home);
        }

        public string Write(string relative, string text)
        {
            var path = Path.Combine(Root, relative);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, text);
            return path;
        }

        /// <summary>Runs VsHost with these arguments, the answers on standard input; gives what it printed.</summary>
        public string Host(string arguments, string answers = "", string environment = null)
        {
            var tests = AppDomain.CurrentDomain.BaseDirectory;
            // Three levels up from the test output folder is taken as the repository root, and the
            // output folder's own name is reused, so tests built into tests/bin/Debug run
            // stubs/VsHost/bin/Debug/VsHost.exe.
            var host = Path.GetFullPath(Path.Combine(tests, "..", "..", "..", "stubs", "VsHost", "bin", new DirectoryInfo(tests).Name, "VsHost.exe"));
            var info = new ProcessStartInfo("mono", "\"" + host + "\" --install \"" + Path.Combine(Root + ".install") + "\" " + arguments)
            {
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // MONO_IOMAP=all lets mono resolve the backslashed, case-mixed paths the package uses;
            // HOME and XDG_CONFIG_HOME point into Home so whatever the run writes there stays with
            // this workspace.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            info.EnvironmentVariables["HOME"] = Home;
            info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(Home, ".config");
            if (environment != null)
                info.EnvironmentVariables[environment.Split('=')[0]] = environment.Split('=')[1];
            using (var process = Process.Start(info))
            {
                // All answers go in at once and input is then closed, so once VsHost has used them
                // up its ReadLine gets null, which it takes as cancel.
                process.StandardInput.Write(answers);
                process.StandardInput.Close();
                // Standard error drains asynchronously while standard output is read to the end,
                // so neither pipe can fill and stall the child; the result is stdout followed by
                // stderr.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd();
                Assert.True(process.WaitForExit(60000));
                return output + error.Result;
            }
        }

        /// <summary>Runs the commands with the solution open and the workspace explorer shown first.</summary>
        public string Explorer(string commands, string answers = "", string doc = null, string environment = null)
        {
            return Host("--solution \"" + Solution + "\"" + (doc == null ? "" : " --doc \"" + doc + "\"") + " CmdidWsView " + commands, answers, environment);
        }

        /// <summary>Starts the toolkit's preview server stand-in and waits until it answers.</summary>
        public Process StartPreviewServer()
        {
            var tool = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "stubs", "tck", "intel_a", "code", "command", "mkwebpreview"));
            var server = Process.Start(new ProcessStartInfo(tool, "-port 8765") { UseShellExecute = false, WorkingDirectory = Root });
            // Polls at most 100 times, 100 ms apart, so about ten seconds, and returns the process
            // whether or not the server answered.
            for (var i = 0; i < 100 && !MWebEngine.PreviewServerAlreadyStarted(); i++)
                System.Threading.Thread.Sleep(100);
            return server;
        }

        /// <summary>
        /// The line VsHost prints when Exec of that command returns 0.
        /// </summary>
        public static string Ran(string command) => "[Exec] " + command + " -> 0";
    }
}
