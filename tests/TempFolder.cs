using System;
using System.Diagnostics;
using System.IO;
using Xunit;

// The tests change the working folder, the environment and Console, so none run beside another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalmatianBuild.Tests
{
    /// <summary>
    /// Gives each test its own temporary folder, and puts back the working folder and the
    /// environment variables that a test changes.
    /// </summary>
    public abstract class TempFolder : IDisposable
    {
        private static readonly string[] m_Variables = { "ProgramFiles", "ProgramFiles(x86)", "ProgramW6432", "PATH" };
        private readonly string[] m_SavedValues;
        private readonly string m_SavedDirectory = Environment.CurrentDirectory;

        protected readonly string Root = Path.Combine(Path.GetTempPath(), "dalmatian-" + Guid.NewGuid().ToString("N"));

        protected static readonly string RepositoryRoot = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", ".."));

        protected TempFolder()
        {
            m_SavedValues = Array.ConvertAll(m_Variables, Environment.GetEnvironmentVariable);
            Directory.CreateDirectory(Root);
        }

        /// <summary>
        /// Writes a file below the temporary folder, making its folders, and returns its full path.
        /// </summary>
        protected string Write(string relativePath, string content)
        {
            string path = Path.Combine(Root, relativePath);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, content);
            return path;
        }

        /// <summary>
        /// Runs a program in a folder, fails the test when it exits non-zero, and returns its output.
        /// </summary>
        protected static string Run(string executable, string args, string workingDirectory)
        {
            var psi = new ProcessStartInfo(executable, args);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.WorkingDirectory = workingDirectory;

            using (Process process = Process.Start(psi))
            {
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                Assert.True(process.ExitCode == 0, executable + " " + args + " failed");
                return output;
            }
        }

        public void Dispose()
        {
            Environment.CurrentDirectory = m_SavedDirectory;
            for (int i = 0; i < m_Variables.Length; i++)
                Environment.SetEnvironmentVariable(m_Variables[i], m_SavedValues[i]);

            // rm, because Mono under MONO_IOMAP=all cannot delete a name holding '\'.
            Run("rm", "-rf \"" + Root + "\"", Path.GetTempPath());
        }
    }
}
