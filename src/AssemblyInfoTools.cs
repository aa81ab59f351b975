/*
 * Rewrites version attributes in an assembly info source file by regular-expression replacement.
 * Each TrySet method checks the file, reads all of its text, looks for lines that hold nothing but
 * the attribute, and writes the whole file back with those lines replaced; when nothing matches it
 * returns false and leaves the file untouched. SetAllVersions runs the three Try methods one after
 * another, and each one reads and writes the file on its own. The Set methods turn a false result
 * into an exception.
 */
using System;
using System.Text.RegularExpressions;
using System.IO;

namespace DalmatianBuild
{
    public class AssemblyInfoTools
    {
        public void SetAllVersions(string assemblyInfoFileName, Version version)
        {
            if (version == null)
                throw new ArgumentNullException("version");

            this.SetAllVersions(assemblyInfoFileName, version.ToString());
        }

        public void SetAllVersions(string assemblyInfoFileName, string version)
        {
            // All three run even after one fails, so the attributes that are present are updated
            // and the missing ones are skipped.
            var r1 = this.TrySetAssemblyVersion(assemblyInfoFileName, version);
            var r2 = this.TrySetAssemblyFileVersion(assemblyInfoFileName, version);
            var r3 = this.TrySetAssemblyInformationalVersion(assemblyInfoFileName, version);

            // Throws only when none of the three attributes was found; finding one or two counts
            // as success.
            if (!r1 && !r2 && !r3)
                throw new Exception("No AssemblyVersion, AssemblyFileVersion or AssemblyInformationalVersion attributes found in " + assemblyInfoFileName);
        }

        public void SetAssemblyVersion(string assemblyInfoFileName, Version version)
        {
            this.SetAssemblyVersion(assemblyInfoFileName, version.ToString());
        }

        /// <summary>
        /// A missing or unnamed file is reported by the Try method as ArgumentNullException or
        /// FileNotFoundException before this general Exception can be raised.
        /// </summary>
        public void SetAssemblyVersion(string assemblyInfoFileName, string version)
        {
            if (!this.TrySetAssemblyVersion(assemblyInfoFileName, version))
                throw new Exception("AssemblyVersion attribute does not exist in " + assemblyInfoFileName);
        }

        public void SetAssemblyFileVersion(string assemblyInfoFileName, Version version)
        {
            this.SetAssemblyFileVersion(assemblyInfoFileName, version.ToString());
        }

        public void SetAssemblyFileVersion(string assemblyInfoFileName, string version)
        {
            if (!this.TrySetAssemblyFileVersion(assemblyInfoFileName, version))
                throw new Exception("AssemblyFileVersion attribute does not exist in " + assemblyInfoFileName);
        }

        public bool TrySetAssemblyVersion(string assemblyInfoFileName, string version)
        {
            #region Input Validation
            // Null or empty names are rejected before the disk is touched.
            if (string.IsNullOrEmpty(assemblyInfoFileName))
                throw new ArgumentNullException("assemblyInfoFileName");

            if (!File.Exists(assemblyInfoFileName))
                throw new FileNotFoundException("File not found", assemblyInfoFileName);
            #endregion

            // With Multiline, ^ and $ match at line boundaries, so the attribute must start in the
            // first column and be spelled exactly as "[assembly: AssemblyVersion(" with one space;
            // indented or commented-out lines are not matched. The captured version may hold only
            // digits, dots and '*', so "1.0.*" matches and "1.0-beta" does not.
            string expression = @"^" + Regex.Escape("[assembly: AssemblyVersion(\"") + @"([0-9\.\*]*)" + Regex.Escape("\")]") + @"\s*$";
            var rx = new Regex(expression, RegexOptions.Multiline);

            string content = File.ReadAllText(assemblyInfoFileName);

            // No match means no write at all, and the caller decides whether that is an error.
            if (!rx.IsMatch(content))
                return false;
            
            // Replace rewrites every matching line, not just the first. The replacement has no
            // trailing whitespace, so whatever \s* matched after the closing bracket is dropped.
            // The new version is inserted as given; if it holds characters outside the captured
            // set, such as "2.0-rc", the next call will no longer match the line.
            string newContent = rx.Replace(content, @"[assembly: AssemblyVersion(""" + version + @""")]");

            File.WriteAllText(assemblyInfoFileName, newContent);

            return true;
        }

        public bool TrySetAssemblyFileVersion(string assemblyInfoFileName, string version)
        {
            #region Input Validation
            if (string.IsNullOrEmpty(assemblyInfoFileName))
                throw new ArgumentNullException("assemblyInfoFileName");

            if (!File.Exists(assemblyInfoFileName))
                throw new FileNotFoundException("File not found", assemblyInfoFileName);
            #endregion

            // Same pattern as for AssemblyVersion, with the file-version attribute name.
            string expression = @"^" + Regex.Escape("[assembly: AssemblyFileVersion(\"") + @"([0-9\.\*]*)" + Regex.Escape("\")]") + @"\s*$";
            var rx = new Regex(expression, RegexOptions.Multiline);

            string content = File.ReadAllText(assemblyInfoFileName);

            if (!rx.IsMatch(content))
                return false;

            string newContent = rx.Replace(content, @"[assembly: AssemblyFileVersion(""" + version + @""")]");

            File.WriteAllText(assemblyInfoFileName, newContent);

            return true;
        }

        public bool TrySetAssemblyInformationalVersion(string assemblyInfoFileName, string version)
        {
            #region Input Validation
            if (string.IsNullOrEmpty(assemblyInfoFileName))
                throw new ArgumentNullException("assemblyInfoFileName");

            if (!File.Exists(assemblyInfoFileName))
                throw new FileNotFoundException("File not found", assemblyInfoFileName);
            #endregion

            // The informational version is held to the same digits, dots and '*' set, so a line
            // such as one ending in "1.0.0-rc" is left alone and counts as not found.
            string expression = @"^" + Regex.Escape("[assembly: AssemblyInformationalVersion(\"") + @"([0-9\.\*]*)" + Regex.Escape("\")]") + @"\s*$";
            var rx = new Regex(expression, RegexOptions.Multiline);

            string content = File.ReadAllText(assemblyInfoFileName);

            if (!rx.IsMatch(content))
                return false;

            string newContent = rx.Replace(content, @"[assembly: AssemblyInformationalVersion(""" + version + @""")]");

            File.WriteAllText(assemblyInfoFileName, newContent);

            return true;
        }
    }
}
