/*
 * Runs git.exe as a child process to create archives, create tags, list tags and resolve
 * revisions. Each call builds one command-line string in which values are wrapped in double quotes
 * with inner quotes doubled, and runs git in the repository path made absolute. Archive and Tag go
 * through executeCommand, which waits and throws on a non-zero exit code. TagList and RevParse
 * read the standard output lines instead. GitPath is looked up under the Program Files folders
 * unless it is assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace DalmatianBuild
{
    public class Git
    {
        /// <summary>
        /// Guards GitPath and its flag so that concurrent callers see a consistent pair.
        /// </summary>
        private object syncObject = new object();

        private bool m_GitPathInitialized;
        private string m_GitPath;
        public string GitPath
        {
            get
            {
                lock (syncObject)
                {
                    if (!this.m_GitPathInitialized)
                    {
                        // PathEx.GetPath also tries the ProgramFiles(x86) and ProgramW6432
                        // folders, and gives null when git.exe is in none of them.
                        this.m_GitPath = PathEx.GetPath(@"%ProgramFiles%\Git\bin\git.exe");
                    }

                    return this.m_GitPath;
                }
            }

            // Any assignment, even null, marks the path as chosen, so no lookup is made
            // afterwards.
            set
            {
                lock (syncObject)
                {
                    this.m_GitPathInitialized = true;
                    this.m_GitPath = value;
                }
            }
        }

        /// <summary>
        /// For example, output "src.zip", format "zip" and treeish "HEAD" give archive
        /// --output="&lt;full path&gt;\src.zip" --format="zip" "HEAD". A null treeish becomes an
        /// empty quoted argument.
        /// </summary>
        public void Archive(string repositoryPath, string output, string treeish, string remoteRepo = null, string format = null)
        {
            string args = "archive";

            if (output != null)
            {
                // The output path is resolved against this process's current directory, not the
                // repository directory git runs in.
                args += string.Format(@" --output=""{0}""", PathEx.GetFullPathSafe(output));
            }

            if (remoteRepo != null)
            {
                args += string.Format(@" --remote=""{0}""", remoteRepo.Replace("\"", "\"\""));
            }

            if (format != null)
            {
                args += string.Format(@" --format=""{0}""", format.Replace("\"", "\"\""));
            }

            args += string.Format(@" ""{0}""", (treeish ?? "").Replace("\"", "\"\""));

            executeCommand(this.GitPath, args, PathEx.GetFullPathSafe(repositoryPath));
        }

        /// <summary>
        /// Options come before the tag name and the commit after it, the order git tag expects. For
        /// example: tag --annotate --message="Release 1.2" "v1.2" "abc123".
        /// </summary>
        public void Tag(string repositoryPath, string name, bool annotate = false, string message = null, string commit = null)
        {
            string args = "tag";

            if (annotate)
            {
                args += " --annotate";
            }

            if (message != null)
            {
                args += string.Format(@" --message=""{0}""", message.Replace("\"", "\"\""));
            }

            args += string.Format(@" ""{0}""", (name ?? "").Replace("\"", "\"\""));

            if (commit != null)
            {
                args += string.Format(@" ""{0}""", commit.Replace("\"", "\"\""));
            }

            executeCommand(this.GitPath, args, PathEx.GetFullPathSafe(repositoryPath));
        }

        /// <summary>
        /// Returns one entry per output line, in git's order, with the pattern passed to --list as
        /// a glob. Unlike Archive and Tag, the exit code is not read, so the result is whatever
        /// lines were printed before the stream closed.
        /// </summary>
        public List<string> TagList(string repositoryPath, string pattern = null)
        {
            string args = "tag --list";

            if (pattern != null)
            {
                args += string.Format(@" ""{0}""", pattern.Replace("\"", "\"\""));
            }

            var list = new List<string>();

            ProcessStartInfo psi = new ProcessStartInfo(GitPath, args);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.WorkingDirectory = PathEx.GetFullPathSafe(repositoryPath);

            using (System.Diagnostics.Process process = Process.Start(psi))
            {
                while(!process.StandardOutput.EndOfStream)
                {
                    list.Add(process.StandardOutput.ReadLine());
                }
            }

            return list;
        }

        /// <summary>
        /// Returns the first output line, usually the object id the name resolves to, or null when
        /// nothing was printed.
        /// </summary>
        public string RevParse(string repositoryPath, string name)
        {
            string args = "rev-parse";
            args += string.Format(@" ""{0}""", (name ?? "").Replace("\"", "\"\""));

            var list = new List<string>();

            ProcessStartInfo psi = new ProcessStartInfo(GitPath, args);
            psi.RedirectStandardOutput = true;
            psi.UseShellExecute = false;
            psi.WorkingDirectory = PathEx.GetFullPathSafe(repositoryPath);

            using (System.Diagnostics.Process process = Process.Start(psi))
            {
                while (!process.StandardOutput.EndOfStream)
                {
                    list.Add(process.StandardOutput.ReadLine());
                }
            }

            return list.FirstOrDefault();
        }

        /// <summary>
        /// Output is not redirected, so git writes straight to this console. The exception names
        /// only the executable file, as in "git.exe returned a non-zero exit code".
        /// </summary>
        private static void executeCommand(string executable, string args, string workingDirectory)
        {
            ProcessStartInfo psi = new ProcessStartInfo(executable, args);
            psi.UseShellExecute = false;
            psi.CreateNoWindow = true;
            psi.WorkingDirectory = workingDirectory;

            using (System.Diagnostics.Process process = Process.Start(psi))
            {
                process.WaitForExit();

                if (process.ExitCode != 0)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "{0} returned a non-zero exit code", Path.GetFileName(psi.FileName)));
            }
        }
    }
}
