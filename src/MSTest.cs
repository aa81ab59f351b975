/*
 * Runs MSTest.exe from a fixed Visual Studio 10.0 install path against one test container,
 * optionally limited to a test category. It throws when the tool exits with a non-zero code.
 */
using System;
using System.Globalization;
using System.IO;
using System.Diagnostics;

namespace DalmatianBuild
{
    public static class MSTest
    {
        /// <summary>
        /// An absolute path with no lookup, so MSTest.exe must exist exactly there.
        /// </summary>
        private const string MSTestExe = @"C:\Program Files (x86)\Microsoft Visual Studio 10.0\Common7\IDE\MSTest.exe";

        public enum MSTestVersion
        {
            Latest,
            MSBuild10
        }

        public static void Test(string testContainer, string categoryFilter = null)
        {
            if (string.IsNullOrEmpty(testContainer))
                throw new ArgumentNullException("testContainer");

            if (!File.Exists(testContainer))
                throw new FileNotFoundException(@"File not found", testContainer);
            
            // Test("Tests.dll", "Unit") gives /TestContainer:"Tests.dll" /Category:"Unit". A null
            // or empty filter leaves out /Category.
            string args = string.Format(CultureInfo.InvariantCulture, @"/TestContainer:""{0}""", testContainer);
            
            if(!string.IsNullOrEmpty(categoryFilter))
                args += string.Format(CultureInfo.InvariantCulture, @" /Category:""{0}""", categoryFilter.Replace("\"", "\"\""));

            ProcessStartInfo psi = new ProcessStartInfo(MSTestExe, args);
            psi.UseShellExecute = false;
            using (Process process = Process.Start(psi))
            {
                process.WaitForExit();

                if (process.ExitCode != 0)
                    throw new Exception(string.Format(CultureInfo.InvariantCulture, @"{0} returned a non-zero exit code", Path.GetFileName(psi.FileName)));
            }
        }
    }
}
