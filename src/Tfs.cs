/*
 * Runs the Team Foundation tf command to check out, add or delete one item specification. The
 * three public methods differ only in the command word they pass to stdCommand. stdCommand
 * validates the itemspec, checks that the executable exists, builds the argument string, waits for
 * tf to exit and throws on a non-zero exit code. The executable path is looked up lazily under a
 * lock unless it has been set explicitly.
 */
using System;
using System.Linq;
using System.Text;

using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace DalmatianBuild
{
    public class Tfs
    {
        private object syncObject = new object();

        private bool m_ExePathInitialized = false;
        private string m_TfExePath = null;
        public string TfExePath
        {
            get
            {
                lock (syncObject)
                {
                    if (!m_ExePathInitialized)
                    {
                        // The pattern has a wildcard in the Visual Studio folder name, leaving the
                        // choice of version to PathEx.GetPath; there is no second candidate.
                        m_TfExePath = PathEx.GetPath("%ProgramFiles%\\Microsoft Visual Studio *\\Common7\\IDE\\TF.exe");
                    }
                    return m_TfExePath;
                }
            }
            set
            {
                lock (syncObject)
                {
                    // Once set, the getter returns this value without any lookup, even null, which
                    // then fails the existence check in every command.
                    m_ExePathInitialized = true;
                    m_TfExePath = value;
                }
            }
        }


        public void Checkout(string itemspec, bool recursive = false)
        {
            stdCommand("checkout", itemspec, recursive);
        }

        public void Add(string itemspec, bool recursive = false)
        {
            stdCommand("add", itemspec, recursive);
        }

        public void Delete(string itemspec, bool recursive = false)
        {
            stdCommand("delete", itemspec, recursive);
        }

        /// <summary>
        /// The output goes inside double quotes. Backslashes before a quote or at the end of the
        /// value are doubled, so they stay literal instead of escaping the quote.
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

        private void stdCommand(string command, string itemspec, bool recursive)
        {
            if (string.IsNullOrEmpty(itemspec)) throw new ArgumentNullException("itemspec");

            if (string.IsNullOrEmpty(TfExePath) ||
                !File.Exists(TfExePath)
            )
                throw new FileNotFoundException("Invalid TfExePath or unable to locate executable");

            // For example, Checkout on C:\src\ with recursive true produces checkout "C:\src\\"
            // /recursive with a trailing space; the doubled backslash keeps the closing quote from
            // being escaped.
            string args = command + " ";
            args += "\"" + escapeArgument(itemspec) + "\" ";
            if (recursive) args += "/recursive ";
            
            // No working directory is set, so tf starts in this process's current directory, and
            // relative itemspecs resolve against it.
            ProcessStartInfo p_info = new ProcessStartInfo(TfExePath, args);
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
