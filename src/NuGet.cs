/*
 * Packs .nuspec files with NuGet.exe and edits nuspec XML: it sets the metadata version and
 * appends file entries. SetVersion and AddFile each load the file through Load, change one node
 * and save at once. The nested NuSpec class keeps one loaded document for several edits until Save
 * is called. Both ways require a root namespace ending in "nuspec.xsd" and bind it to the prefix
 * "ns" for XPath. NuGetPath is found by a wildcard search in a packages folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;
using System.Globalization;

namespace DalmatianBuild
{
    public class NuGet
    {
        private object syncObject = new object();

        /// <summary>
        /// Set after the first lookup even when nothing was found; Pack then reports a missing
        /// NuGet.exe instead of searching again.
        /// </summary>
        private bool m_NuGetPathInitialized;
        private string m_NuGetPath;

        public string NuGetPath
        {
            get
            {
                lock (syncObject)
                {
                    if (!m_NuGetPathInitialized)
                    {
                        // %NuGetPackages% is a placeholder that PathEx.ResolvePath replaces with a
                        // packages directory three or four levels above the current directory. The
                        // '*' matches any NuGet.CommandLine version folder, and the first one that
                        // holds tools\NuGet.exe wins.
                        this.m_NuGetPath = PathEx.GetPath(@"%NuGetPackages%\NuGet.CommandLine.*\tools\NuGet.exe");
                        this.m_NuGetPathInitialized = true;
                    }

                    return m_NuGetPath;
                }
            }

            set
            {
                lock (syncObject)
                {
                    this.m_NuGetPathInitialized = true;
                    this.m_NuGetPath = value;
                }
            }
        }

        public void Pack(string nuSpecFile, string outputDirectory)
        {
            if (string.IsNullOrEmpty(nuSpecFile))
                throw new ArgumentNullException("nuSpecFile");

            if (!File.Exists(nuSpecFile))
                throw new FileNotFoundException("File not found", nuSpecFile);

            // The tool is checked before any command line is built, so a missing NuGet.exe is
            // reported before the process starts.
            if (string.IsNullOrEmpty(NuGetPath) || !File.Exists(NuGetPath))
                throw new FileNotFoundException("Unable to find NuGet.exe or invalid path specified in NuGetPath property. Add NuGet.CommandLine to the solution or specify a value in 'NuGetPath' property.");

            // Neither path has its quotes doubled, and a null outputDirectory becomes an empty
            // quoted argument. Trailing backslashes are doubled so that they do not escape the
            // closing quote.
            string args = "pack \"" + nuSpecFile + "\" ";
            // For example, outputDirectory "out\" becomes -OutputDirectory "out\\".
            args += " -OutputDirectory \"" + Regex.Replace(outputDirectory ?? "", @"\\+$", "$0$0") + "\"";

            ProcessStartInfo psi = new ProcessStartInfo(NuGetPath, args);
            psi.UseShellExecute = false;
            using (Process process = Process.Start(psi))
            {
                process.WaitForExit();

                if (process.ExitCode != 0)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, "{0} returned a non-zero exit code", Path.GetFileName(psi.FileName)));
            }
        }

        /// <summary>
        /// The returned NuSpec loads and checks the file at once, so a bad file or namespace fails
        /// here and not on a later edit.
        /// </summary>
        [Obsolete]
        public NuSpec OpenNuSpec(string fileName)
        {
            return new NuSpec(fileName);
        }

        /// <summary>
        /// Shared by SetVersion and AddFile. A root element with no namespace is rejected too,
        /// because its NamespaceURI is empty and does not end with "nuspec.xsd".
        /// </summary>
        private XmlDocument Load(string nuSpecFile, out XmlNamespaceManager namespaces)
        {
            if (string.IsNullOrEmpty(nuSpecFile))
                throw new ArgumentNullException("nuSpecFile");

            if (!File.Exists(nuSpecFile))
                throw new FileNotFoundException("File not found", nuSpecFile);

            var doc = new XmlDocument();
            doc.Load(nuSpecFile);

            string namespaceURI = doc.DocumentElement.NamespaceURI;

            namespaces = new XmlNamespaceManager(doc.NameTable);

            if (namespaceURI.EndsWith("nuspec.xsd"))
            {
                namespaces.AddNamespace("ns", namespaceURI);
            }
            else
            {
                throw new Exception("Namespace does not apper to be a valid nuspec namespace");
            }

            return doc;
        }

        public void SetVersion(string nuSpecFile, Version version)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            SetVersion(nuSpecFile, version.ToString());
        }

        public void SetVersion(string nuSpecFile, string version)
        {
            XmlNamespaceManager namespaces;
            var doc = Load(nuSpecFile, out namespaces);

            // The prefix is needed because the nuspec elements sit in a default namespace, and
            // unprefixed XPath names would match nothing. When the version element is absent, the
            // node is null and the next line throws before anything is saved.
            var versionNode = doc.SelectSingleNode("/ns:package/ns:metadata/ns:version", namespaces);

            versionNode.InnerText = version;

            // Overwrites the nuspec in place.
            doc.Save(nuSpecFile);
        }

        public void AddFile(string nuSpecFile, string source, string target)
        {
            XmlNamespaceManager namespaces;
            var doc = Load(nuSpecFile, out namespaces);

            var filesNode = doc.SelectSingleNode("/ns:package/ns:files", namespaces);

            // The element is created in the nuspec namespace. Without that it would sit in no
            // namespace and be written with an empty xmlns inside the files element.
            var fileNode = doc.CreateElement("file", namespaces.LookupNamespace("ns"));
            fileNode.SetAttribute("src", source);
            fileNode.SetAttribute("target", target);

            // Appended last with no duplicate check, so two calls with the same source give two
            // entries.
            filesNode.AppendChild(fileNode);

            doc.Save(nuSpecFile);
        }

        /// <summary>
        /// Holds one parsed nuspec in memory. Changes to Version or AddFile reach the disk only
        /// when Save is called, and Save writes to FileName.
        /// </summary>
        public class NuSpec
        {
            public string FileName { get; set; }

            private XmlDocument doc;
            private XmlNamespaceManager namespaces;

            public NuSpec(string fileName)
            {
                doc = new XmlDocument();
                doc.Load(fileName);

                string namespaceURI = doc.DocumentElement.NamespaceURI;

                namespaces = new XmlNamespaceManager(doc.NameTable);

                if (namespaceURI.EndsWith("nuspec.xsd"))
                {
                    namespaces.AddNamespace("ns", namespaceURI);
                }
                else
                {
                    throw new Exception("Namespace does not apper to be a valid nuspec namespace");
                }

                // Set only after a successful load and namespace check. Changing it later makes
                // Save write to the new path.
                this.FileName = fileName;
            }

            /// <summary>
            /// Each access looks the version node up again. When the element is missing, both get
            /// and set throw on the null node.
            /// </summary>
            public string Version {
                get
                {
                    var versionNode = doc.SelectSingleNode("/ns:package/ns:metadata/ns:version", namespaces);
                    return versionNode.InnerText;
                }
                set
                {
                    var versionNode = doc.SelectSingleNode("/ns:package/ns:metadata/ns:version", namespaces);
                    versionNode.InnerText = value;
                }
            }

            public void AddFile(string source, string target)
            {
                var filesNode = doc.SelectSingleNode("/ns:package/ns:files", namespaces);

                var fileNode = doc.CreateElement("file", namespaces.LookupNamespace("ns"));
                fileNode.SetAttribute("src", source);
                fileNode.SetAttribute("target", target);

                filesNode.AppendChild(fileNode);
            }

            public void Save()
            {
                doc.Save(this.FileName);
            }
        }
    }
}
