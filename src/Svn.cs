/*
 * Drives the Subversion command-line tools as child processes: svnadmin creates a repository, and
 * svn exports and imports. Helpers turn local paths into file URLs and join URL segments. The two
 * executable paths are resolved lazily under one shared lock, and reading SvnExePath also settles
 * SvnAdminExePath if it has not been set. Each command method validates its arguments, checks that
 * the executable file exists, escapes its path arguments and hands the finished string to
 * executeCommand.
 */
using System;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Globalization;
using System.IO;


namespace DalmatianBuild
{
    public class Svn
    {
        /// <summary>
        /// Guards both executable path fields, so the SvnExePath getter can fill in the svnadmin
        /// path without racing the SvnAdminExePath accessors.
        /// </summary>
        private object syncObject = new object();

        private bool m_SvnExePathInitialized = false;
        private string m_SvnExePath = null;
        public string SvnExePath
        {
            get
            {
                lock (syncObject)
                {
                    if (!m_SvnExePathInitialized)
                    {
                        // Both install locations are handed to PathEx.GetPath, with the SlikSvn
                        // one listed first.
                        m_SvnExePath = PathEx.GetPath(
                            "%ProgramFiles%\\SlikSvn\\bin\\svn.exe",
                            "%ProgramFiles%\\TortoiseSVN\\bin\\svn.exe"
                        );

                        // initialize SvnAdminExePath as well, since it should be in the same location
                        if (!m_SvnAdminExePathInitialized)
                        {
                            // This runs only when SvnAdminExePath has been neither set nor
                            // resolved, so a value assigned through its setter is never
                            // overwritten here. Marking the field initialized makes the
                            // SvnAdminExePath getter return this result without looking again.
                            m_SvnAdminExePath = PathEx.GetPath(
                                "%ProgramFiles%\\SlikSvn\\bin\\svnadmin.exe",
                                "%ProgramFiles%\\TortoiseSVN\\bin\\svnadmin.exe"
                            );
                            m_SvnAdminExePathInitialized = true;
                        }
                    }
                    return m_SvnExePath;
                }
            }
            set
            {
                lock (syncObject)
                {
                    // Once set, the getter stops consulting PathEx and returns this value, even
                    // null; a null path then makes the commands throw FileNotFoundException.
                    m_SvnExePathInitialized = true;
                    m_SvnExePath = value;
                }
            }
        }

        private bool m_SvnAdminExePathInitialized = false;
        private string m_SvnAdminExePath = null;
        public string SvnAdminExePath
        {
            get
            {
                lock (syncObject)
                {
                    if (!m_SvnAdminExePathInitialized)
                    {
                        m_SvnAdminExePath = PathEx.GetPath(
                            "%ProgramFiles%\\SlikSvn\\bin\\svnadmin.exe",
                            "%ProgramFiles%\\TortoiseSVN\\bin\\svnadmin.exe"
                        );
                    }
                    return m_SvnAdminExePath;
                }
            }
            set
            {
                lock (syncObject)
                {
                    m_SvnAdminExePathInitialized = true;
                    m_SvnAdminExePath = value;
                }
            }
        }


        public string PathToUrl(string path)
        {
            if (path == null) throw new ArgumentNullException("path");

            if (!Path.IsPathRooted(path))
                path = Path.GetFullPath(path);

            Uri uri = new Uri(path);
            
            return uri.ToString();
        }

        public string UrlAppend(string rootUrl, params string[] additionalPaths)
        {
            if (string.IsNullOrEmpty(rootUrl)) throw new ArgumentNullException("rootUrl");
            if (additionalPaths == null) throw new ArgumentNullException("additionalPaths");
            // An empty segment is rejected with the same exception as a null array.
            if (additionalPaths.Any(p => string.IsNullOrEmpty(p))) throw new ArgumentNullException("additionalPaths");

            string url = rootUrl;
            foreach (string path in additionalPaths)
            {
                // if the url so far ends with a slash
                // just append that path
                if (url.EndsWith("/"))
                    url += path.Replace("\\", "/");
                else
                    url = url + "/" + path.Replace("\\", "/");
            }

            // remove any trailing path separator
            if (url.EndsWith("/"))
                url = url.Substring(0, url.Length - 1);

            return url;
        }

        /// <summary>
        /// Escapes a value that the caller will wrap in double quotes. Backslashes are counted
        /// rather than copied. They are written once each before an ordinary character, doubled
        /// plus one before a quote so the quote stays literal, and doubled at the end so they do
        /// not escape the closing quote. For example, C:\dir\ becomes C:\dir\\ and say"hi" becomes
        /// say\"hi\".
        /// </summary>
        private static string escapeArgument(string value)
        {
            StringBuilder escaped = new StringBuilder();
            int backslashes = 0;
            foreach (char ch in value)
            {
                if (ch == '\\')
                {
                    backslashes++;
                    continue;
                }

                if (ch == '"')
                    escaped.Append('\\', backslashes * 2 + 1);
                else
                    escaped.Append('\\', backslashes);

                backslashes = 0;
                escaped.Append(ch);
            }
            escaped.Append('\\', backslashes * 2);
            return escaped.ToString();
        }

        /// <summary>
        /// Runs the tool without a shell or console window and blocks until it exits. Output is not
        /// redirected, and a non-zero exit code becomes an exception naming only the executable's
        /// file name.
        /// </summary>
        private static void executeCommand(string executable, string args)
        {
            ProcessStartInfo info = new ProcessStartInfo(executable, args);
            info.UseShellExecute = false;
            info.CreateNoWindow = true;

            using (Process p = Process.Start(info))
            {
                p.WaitForExit();
                if (p.ExitCode != 0)
                    throw new Exception(
                        string.Format(
                            CultureInfo.InvariantCulture,
                            "{0} returned a non-zero exit code",
                            Path.GetFileName(info.FileName)
                        )
                    );
            }
        }

        public void CreateRepository(string repositoryUrl)
        {
            if (string.IsNullOrEmpty(repositoryUrl)) throw new ArgumentNullException("repositoryUrl");

            // Reading SvnAdminExePath may trigger the path lookup; a missing or unset executable
            // fails here, before any process starts.
            if (string.IsNullOrEmpty(SvnAdminExePath) ||
                !File.Exists(SvnAdminExePath)
            )
                throw new FileNotFoundException("Invalid SvnAdminExePath or unable to locate executable");

            string args = string.Format(
                CultureInfo.InvariantCulture,
                "create \"{0}\"",
                escapeArgument(repositoryUrl)
            );

            executeCommand(SvnAdminExePath, args);
        }

        public void Export(string repositoryUrl, string destinationPath)
        {
            if (string.IsNullOrEmpty(repositoryUrl)) throw new ArgumentNullException("repositoryUrl");
            if (string.IsNullOrEmpty(destinationPath)) throw new ArgumentNullException("destinationPath");
            
            if (string.IsNullOrEmpty(SvnExePath) ||
                !File.Exists(SvnExePath)
            )
                throw new FileNotFoundException("Invalid SvnExePath or unable to locate executable");

            // --non-interactive stops svn from prompting for input while the call waits for it to
            // exit. Only the destination goes through escapeArgument; the URL is quoted as given.
            string args = string.Format(
                CultureInfo.InvariantCulture,
                "export --non-interactive \"{0}\" \"{1}\"",
                repositoryUrl,
                escapeArgument(destinationPath)
            );

            executeCommand(SvnExePath, args);
        }

        public void Import(string sourcePath, string repositoryUrl, string message)
        {
            if (string.IsNullOrEmpty(sourcePath)) throw new ArgumentNullException("sourcePath");
            if (string.IsNullOrEmpty(repositoryUrl)) throw new ArgumentNullException("repositoryUrl");

            if (string.IsNullOrEmpty(SvnExePath) ||
                !File.Exists(SvnExePath)
            )
                throw new FileNotFoundException("Invalid SvnExePath or unable to locate executable");

            // A null message becomes empty, so --message is always followed by a quoted argument,
            // possibly an empty one.
            if (message == null) message = "";

            string args = string.Format(
                CultureInfo.InvariantCulture,
                "import --non-interactive \"{0}\" \"{1}\" --message \"{2}\"",
                escapeArgument(sourcePath),
                repositoryUrl,
                escapeArgument(message)
            );

            executeCommand(SvnExePath, args);
        }
    }
}
