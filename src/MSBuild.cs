/*
 * Finds MSBuild.exe under the .NET Framework folder for the version chosen at construction and
 * runs a Rebuild of a solution or project in a given configuration. It throws when MSBuild exits
 * with a non-zero code. The path is resolved under a lock on first read and cached, unless the
 * setter replaces it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Globalization;

namespace DalmatianBuild
{
    public class MSBuild
    {
        private object syncObject = new object();

        /// <summary>
        /// Once set, the flag stays true even if the lookup found nothing, so a null path is cached
        /// and not searched for again.
        /// </summary>
        private bool m_MSBuildPathInitialized;
        private string m_MSBuildPath;

        public MSBuild(MSBuildVersion version)
        {
            this.Version = version;
        }

        /// <summary>
        /// Fixed at construction; it decides which framework folders MSBuildPath searches.
        /// </summary>
        public MSBuildVersion Version { get; private set; }

        public string MSBuildPath
        {
            get
            {
                lock (syncObject)
                {
                    if (!this.m_MSBuildPathInitialized)
                    {
                        // Latest tries 4.0, then 3.5, then 2.0 and takes the first one that
                        // exists.
                        if (this.Version == MSBuildVersion.Latest)
                        {
                            this.m_MSBuildPath = PathEx.GetPath(
                                @"%windir%\Microsoft.NET\Framework\v4.0.30319\MSBuild.exe",
                                @"%windir%\Microsoft.NET\Framework\v3.5\MSBuild.exe",
                                @"%windir%\Microsoft.NET\Framework\v2.0.50727\MSBuild.exe"
                            );
                        }
                        else if (this.Version == MSBuildVersion.MSBuild40)
                        {
                            this.m_MSBuildPath = PathEx.GetPath(
                                @"%windir%\Microsoft.NET\Framework\v4.0.30319\MSBuild.exe"
                            );
                        }
                        else if (this.Version == MSBuildVersion.MSBuild35)
                        {
                            this.m_MSBuildPath = PathEx.GetPath(
                                @"%windir%\Microsoft.NET\Framework\v3.5\MSBuild.exe"
                            );
                        }
                        else if (this.Version == MSBuildVersion.MSBuild20)
                        {
                            this.m_MSBuildPath = PathEx.GetPath(
                                @"%windir%\Microsoft.NET\Framework\v2.0.50727\MSBuild.exe"
                            );
                        }

                        // Set after every branch, and also when Version matches none of them, so
                        // the first read decides the cached value.
                        this.m_MSBuildPathInitialized = true;
                    }

                    return this.m_MSBuildPath;
                }
            }

            set
            {
                lock (syncObject)
                {
                    this.m_MSBuildPathInitialized = true;
                    this.m_MSBuildPath = value;
                }
            }
        }

        public enum MSBuildVersion
        {
            Latest,
            MSBuild20,
            MSBuild35,
            MSBuild40
        }

        /// <summary>
        /// Checks run in this order: null or empty solution path, then configuration, then
        /// existence of the file.
        /// </summary>
        public void Build(string solutionLocation, string configuration = @"Release")
        {
            if(string.IsNullOrEmpty(solutionLocation))
                throw new ArgumentNullException("solutionLocation");

            if (string.IsNullOrEmpty(configuration))
                throw new ArgumentNullException("configuration");

            if(!File.Exists(solutionLocation))
                throw new FileNotFoundException(@"File not found", solutionLocation);

            // Build("App.sln") gives "App.sln" /target:Rebuild /p:Configuration="Release". Quotes
            // are doubled only in the configuration. A relative solution path is resolved by
            // MSBuild against the current directory it inherits from this process.
            string args = string.Format(CultureInfo.InvariantCulture, @"""{0}"" /target:Rebuild /p:Configuration=""{1}""", solutionLocation, configuration.Replace("\"", "\"\""));

            ProcessStartInfo psi = new ProcessStartInfo(this.MSBuildPath, args);
            psi.UseShellExecute = false;
            using (Process process = Process.Start(psi))
            {
                // Output is not redirected. The call blocks until MSBuild exits and then reports
                // failure only through the exit code.
                process.WaitForExit();

                if (process.ExitCode != 0)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, @"{0} returned a non-zero exit code", Path.GetFileName(psi.FileName)));
            }
        }
    }
}
