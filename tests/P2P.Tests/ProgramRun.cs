using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace P2P.Tests
{
    /// <summary>
    /// One of the two programs run under mono, its standard input piped and its output kept
    /// </summary>
    internal sealed class ProgramRun : IDisposable
    {
        private readonly StringBuilder output = new StringBuilder();

        public readonly Process Process;

        public ProgramRun(string exeName)
        {
            // Quoting keeps a base directory with spaces as a single argument to mono.
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exeName) + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            Process = Process.Start(info);
            // Lines arrive on another thread, so every read and write of the buffer takes the same
            // lock.
            Process.OutputDataReceived += (sender, e) => { lock (output) output.AppendLine(e.Data); };
            Process.BeginOutputReadLine();
        }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Type(string line)
        {
            Process.StandardInput.WriteLine(line);
        }

        /// <summary>
        /// Types the line that ends the program and answers its exit code
        /// </summary>
        public int Exit(string line)
        {
            Type(line);
            Assert.True(Process.WaitForExit(10000));
            // The timed wait can return before the last output lines are delivered; the untimed
            // wait also waits for redirected output to finish, so Output is complete afterwards.
            Process.WaitForExit();
            return Process.ExitCode;
        }

        public void Dispose()
        {
            // A failed test must not leave the program running.
            if (!Process.HasExited)
                Process.Kill();
            Process.Dispose();
        }

        /// <summary>
        /// Polls the condition for up to ten seconds
        /// </summary>
        public static bool Until(Func<bool> condition)
        {
            // 100 polls of 100 ms give the ten seconds; the condition is checked once more after
            // the last sleep.
            for (int i = 0; i < 100 && !condition(); i++)
                Thread.Sleep(100);
            return condition();
        }
    }
}
