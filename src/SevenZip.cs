using System;

using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Text.RegularExpressions;


namespace DalmatianBuild
{
    /// <summary>
    /// Wraps the 7-Zip command-line tool; every operation runs it synchronously and throws when it
    /// exits with a non-zero code.
    /// </summary>
    public class SevenZip
    {
        private object syncObject = new object();

        private bool m_SevenZipExePathInitialized = false;


        /// <summary>
        /// Gets/sets the path to the 7-Zip executable.
        /// Defaults to %NuGetPackages%\7-Zip.CommandLine.*\tools\7za.exe or %ProgramFiles%\7-Zip\7z.exe.
        /// </summary>
        private string m_SevenZipExePath = null;
        public string SevenZipExePath
        {
            get
            {
                lock (syncObject)
                {
                    // The default is resolved on every read until a setter runs, so a tool
                    // installed later can still be found; only an explicit set, even to null,
                    // stops the lookup.
                    if (!m_SevenZipExePathInitialized)
                    {
                        m_SevenZipExePath = PathEx.GetPath("%NuGetPackages%\\7-Zip.CommandLine.*\\tools\\7za.exe", "%ProgramFiles%\\7-Zip\\7z.exe");
                    }
                    return m_SevenZipExePath;
                }
            }
            set
            {
                lock (syncObject)
                {
                    m_SevenZipExePathInitialized = true;
                    m_SevenZipExePath = value;
                }
            }
        }


        /// <summary>
        /// Creates an archive of files contained in the source directory.
        /// Archive contents are relative to the sourceDirectory.
        /// </summary>
        /// <param name="sourceDirectory">The target directory containing the files.</param>
        /// <param name="archiveFileName">The target archive filename.</param>
        /// <param name="exlcudeVersionControlFiles">If true, version control files and directories (.svn, .git, *.scc) are excluded.</param>
        /// <param name="excludePerUserSettings">If true, per-user settings files and directories (*.user, *.suo) are excluded.</param>
        public void CreateZip(string sourceDirectory, string archiveFileName, bool exlcudeVersionControlFiles = true, bool excludePerUserSettings = true)
        {
            if (string.IsNullOrEmpty(sourceDirectory)) throw new ArgumentNullException("sourceDirectory");
            if (string.IsNullOrEmpty(archiveFileName)) throw new ArgumentNullException("archiveFileName");

            if (!Directory.Exists(sourceDirectory)) throw new FileNotFoundException("Directory not found", sourceDirectory);
            // Refusing an existing archive stops 7-Zip from adding to it rather than creating a
            // fresh one.
            if (File.Exists(archiveFileName)) throw new IOException("Archive file '" + archiveFileName + "' already exists");

            // The archive path must be absolute before the working directory changes to
            // sourceDirectory, or a relative name would land inside the folder being archived.
            if (!Path.IsPathRooted(archiveFileName)) archiveFileName = Path.GetFullPath(archiveFileName);
            if (!Path.IsPathRooted(sourceDirectory)) sourceDirectory = Path.GetFullPath(sourceDirectory);

            // Output looks like: a "C:\out\a.zip" "*" -xr!.svn ... ; the "*" wildcard is expanded
            // inside the working directory, which is what keeps archive paths relative to
            // sourceDirectory.
            string sz_args = string.Format(
                CultureInfo.InvariantCulture,
                "a \"{0}\" \"{1}\"{2}{3}",
                archiveFileName,
                "*", // all files
                !exlcudeVersionControlFiles ? "" : " -xr!.svn -xr!.git -xr!*.scc -xr!*.vssscc -xr!*.vspscc",
                excludePerUserSettings ? " -xr!*.user -xr!*.suo" : ""
            );

            // Unlike Extract, the executable is not checked up front, so a bad path fails inside
            // Process.Start instead of with FileNotFoundException.
            ProcessStartInfo p_info = new ProcessStartInfo(SevenZipExePath, sz_args);
            p_info.UseShellExecute = false;
            p_info.WorkingDirectory = sourceDirectory;

            using (Process p_ext = Process.Start(p_info))
            {
                // Blocks with no timeout; a tool that waits for input hangs the caller.
                p_ext.WaitForExit();
                if (p_ext.ExitCode != 0)
                    throw new Exception(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0} returned a non-zero exit code",
                            Path.GetFileName(p_info.FileName)
                        )
                    );
            }
        }

        /// <summary>
        /// Extracts an archive to the destination directory.
        /// </summary>
        /// <param name="archiveFileName">The target archive filename.</param>
        /// <param name="destinationDirectory">The target directory to receive the files.</param>
        public void Extract(string archiveFileName, string destinationDirectory)
        {
            if (string.IsNullOrEmpty(archiveFileName)) throw new ArgumentNullException("archiveFileName");
            if (string.IsNullOrEmpty(destinationDirectory)) throw new ArgumentNullException("destinationDirectory");

            if (string.IsNullOrEmpty(SevenZipExePath) ||
                !File.Exists(SevenZipExePath)
            )
                throw new FileNotFoundException("Invalid SevenZipExePath or unable to locate executable");

            // The -o switch takes its directory with no space, so the quotes wrap the whole
            // switch, e.g. "-oC:\dest". Trailing backslashes are doubled so that they do not escape
            // the closing quote.
            string sz_args = string.Format(
                CultureInfo.InvariantCulture,
                "x \"-o{1}\" \"{0}\"",
                archiveFileName,
                Regex.Replace(destinationDirectory, @"\\+$", "$0$0")
            );

            ProcessStartInfo p_info = new ProcessStartInfo(SevenZipExePath, sz_args);
            p_info.UseShellExecute = false;

            using (Process p_ext = Process.Start(p_info))
            {
                p_ext.WaitForExit();
                if (p_ext.ExitCode != 0)
                    throw new Exception(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0} returned a non-zero exit code",
                            Path.GetFileName(p_info.FileName)
                        )
                    );
            }
        }
    }
}
