/*
 * Edits MSBuild project files in place: it loads the XML, overwrites the text of matching property
 * elements and saves the file back. The typed setters only choose a property name, plus a string
 * such as v3.5 for the framework version, and then delegate to SetProperty.
 */
using System;

using System.Xml;

namespace DalmatianBuild
{
    public class VisualStudioProject
    {
        public VisualStudioProject()
        {
        }

        public enum TargetFrameworkVersion
        {
            /// <summary>
            /// v40 is explicitly 0, so a default value of this enum means v4.0.
            /// </summary>
            v40 = 0,
            v35,
            v20
        }

        public void SetTargetFrameworkVersion(string projectFile, TargetFrameworkVersion version)
        {
            string version_str;
            if (version == TargetFrameworkVersion.v20)
                version_str = "v2.0";
            else if (version == TargetFrameworkVersion.v35)
                version_str = "v3.5";
            else if (version == TargetFrameworkVersion.v40)
                version_str = "v4.0";
            else
                throw new NotSupportedException();

            SetProperty(projectFile, "TargetFrameworkVersion", version_str);
        }

        public void SetOutputPath(string projectFile, string outputPath)
        {
            SetProperty(projectFile, "OutputPath", outputPath);
        }

        public void SetAssemblyOriginatorKeyFile(string projectFile, string keyFile)
        {
            SetProperty(projectFile, "AssemblyOriginatorKeyFile", keyFile);
        }

        /// <summary>
        /// Updates every matching element, for example an OutputPath in both a Debug and a Release
        /// PropertyGroup. If none exists, nothing is added, yet the file is still rewritten. Only
        /// direct children of PropertyGroup under the root Project in the MSBuild 2003 namespace
        /// can match.
        /// </summary>
        public void SetProperty(string projectFile, string propertyName, string value)
        {
            XmlDocument projectDoc = new XmlDocument();
            // With no resolver, external resources such as DTDs are not fetched during loading.
            projectDoc.XmlResolver = null;
            projectDoc.Load(projectFile);

            // find all property nodes
            foreach(XmlElement node in projectDoc.SelectNodes("/o:Project/o:PropertyGroup/o:" + propertyName, namespaceManager(projectDoc)))
            {
                node.InnerText = value;
            }

            projectDoc.Save(projectFile);
        }

        private XmlNamespaceManager namespaceManager(XmlDocument doc)
        {
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(doc.NameTable);
            nsmgr.AddNamespace("o", "http://schemas.microsoft.com/developer/msbuild/2003");
            return nsmgr;
        }
    }
}
