using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

namespace MySqlQueryTool.Tests
{
    /// <summary>
    /// Runs the built exe under mono as a user does: lines typed on standard input, standard output read
    /// back. Each home folder is a user of its own, with its own registry under .mono.
    /// </summary>
    static class Tool
    {
        public const string Conn = "Server=127.0.0.1;Uid=qt;Pwd=qtpass;";
        // The tool has no exit command, so every input ends with this unknown word.
        const string End = "zzend";

        static readonly string Exe = FindExe();

        public static string NewHome()
        {
            string home = Path.Combine(Path.GetTempPath(), "mqt-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(home);
            return home;
        }

        public static string Run(string home, params string[] lines) => Run(home, false, lines);

        public static string Run(string home, bool keepAlive, params string[] lines) => Run(null, home, keepAlive, lines);

        /// <summary>
        /// Types the lines and returns the output once the end word is answered. With keepAlive the process
        /// lives a few seconds more, so that mono writes its registry changes to disk. A locale, when given,
        /// sets the culture.
        /// </summary>
        public static string Run(string locale, string home, bool keepAlive, params string[] lines)
        {
            var psi = new ProcessStartInfo("mono", "\"" + Exe + "\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                WorkingDirectory = home,
            };
            psi.Environment["HOME"] = home;
            psi.Environment["MONO_IOMAP"] = "all";
            if (locale != null) psi.Environment["LC_ALL"] = locale;

            var output = new StringBuilder();
            var answered = new ManualResetEventSlim();
            using (var p = Process.Start(psi))
            {
                p.OutputDataReceived += (s, e) =>
                {
                    if (e.Data == null) return;
                    lock (output) output.Append(e.Data).Append('\n');
                    if (e.Data.Contains(End + " is not a supported command.")) answered.Set();
                };
                p.BeginOutputReadLine();
                foreach (string line in lines) p.StandardInput.WriteLine(line);
                p.StandardInput.WriteLine(End);
                p.StandardInput.Flush();

                bool ok = answered.Wait(TimeSpan.FromSeconds(60));
                if (ok && keepAlive) Thread.Sleep(4000);
                p.Kill();
                p.WaitForExit();
                lock (output)
                {
                    Assert.True(ok, "no answer to the end word; output:\n" + output);
                    return output.ToString();
                }
            }
        }

        static string FindExe()
        {
            for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            {
                string exe = Path.Combine(dir.FullName, "src", "MySqlQueryTool", "bin", "Debug", "net48", "MySqlQueryTool.exe");
                if (File.Exists(exe)) return exe;
            }
            throw new FileNotFoundException("build src/MySqlQueryTool first");
        }
    }
}
