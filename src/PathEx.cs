/*
 * Locates tools on disk from candidate path patterns that may hold environment variables, a
 * %NuGetPackages% placeholder and '*' wildcards. GetPath first tries each candidate in order
 * through ResolvePath. It then retries candidates that contain %ProgramFiles% under the x86 and
 * W6432 program folders, and returns the first hit or null. ResolvePath expands a pattern and
 * walks its wildcard segments recursively. GetFullPathSafe turns relative paths into absolute
 * ones.
 */
using System;
using System.Linq;
using System.IO;

namespace DalmatianBuild
{
    internal static class PathEx
    {
        /// <summary>
        /// Returns the first existing path from the list of candidates
        /// </summary>
        public static string GetPath(params string[] paths)
        {
            foreach (var p in paths)
            {
                string candidate = ResolvePath(p);
                if (candidate != null)
                    return candidate;
            }

            if (!string.IsNullOrEmpty(Environment.ExpandEnvironmentVariables("%ProgramFiles(x86)%")))
            {
                foreach (var p in paths)
                {
                    if(p.Contains("%ProgramFiles%"))
                    {
                        // This pass handles only candidates that spell %ProgramFiles% exactly. It
                        // resolves no wildcards and accepts only files, not directories.
                        string candidate = Environment.ExpandEnvironmentVariables(p.Replace("%ProgramFiles%", "%ProgramFiles(x86)%"));
                        if (File.Exists(candidate))
                            return candidate;
                    }
                }
            }

            if (!string.IsNullOrEmpty(Environment.ExpandEnvironmentVariables("%ProgramW6432%")))
            {
                foreach (var p in paths)
                {
                    if (p.Contains("%ProgramFiles%"))
                    {
                        // Same retry as above, using the ProgramW6432 folder.
                        string candidate = Environment.ExpandEnvironmentVariables(p.Replace("%ProgramFiles%", "%ProgramW6432%"));
                        if (File.Exists(candidate))
                            return candidate;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the expanded path when it exists as a file or a directory, with wildcard
        /// segments replaced by the first matching directories, or null when nothing matches.
        /// </summary>
        private static string ResolvePath(string path)
        {
            //we represent the packages directory with a placeholder, because the nuget packages directory will not always be in the same location
            if (path.IndexOf("%NuGetPackages%", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The relative candidates resolve against the current directory: three levels up
                // is tried first, then four.
                path = path.Replace("%NuGetPackages%", ResolvePath(@"..\..\..\packages") ?? ResolvePath(@"..\..\..\..\packages"));
            }

            path = Environment.ExpandEnvironmentVariables(path);

            if (path.Contains("*"))
            {
                // Both separators split the path and segments are rejoined with the platform
                // separator. "C:\pkgs\NuGet.CommandLine.*\tools\NuGet.exe" gives the prefix
                // "C:\pkgs", the pattern "NuGet.CommandLine.*" and the suffix "tools\NuGet.exe".
                string[] parts = path.Split(new char[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar });
                for (int i = 0; i < parts.Count(); i++)
                {
                    if (parts[i].Contains('*'))
                    {
                        var prefix = string.Join(Path.DirectorySeparatorChar.ToString(), parts.Take(i).ToArray());
                        var dirpattern = parts[i];
                        var suffix = string.Join(Path.DirectorySeparatorChar.ToString(), parts.Skip(i + 1).ToArray());

                        if (Directory.Exists(prefix))
                        {
                            // Only directories are listed, so a wildcard matches folder names,
                            // never file names. Children are tried in the order GetDirectories
                            // returns them, and later wildcards in the suffix are handled by the
                            // recursive call.
                            foreach (var child in Directory.GetDirectories(prefix, dirpattern))
                            {
                                if (string.IsNullOrEmpty(suffix))
                                    return child;

                                var subResult = ResolvePath(Path.Combine(child, suffix));
                                if (subResult != null)
                                    return subResult;
                            }
                        }

                        // Only the first wildcard segment is handled at this level. A missing
                        // prefix, or no child whose suffix resolves, ends the search.
                        return null; //if just one doesn't exist, the whole thing don't exist
                    }
                }

                return null; //no wildcards found... how did this happen?
            }
            else
            {
                if (Directory.Exists(path) || File.Exists(path))
                    return path;
                else
                    return null;
            }
        }

        /// <summary>
        /// Rooted paths are returned as given, without normalizing segments such as "..". Relative
        /// ones are resolved against the process's current directory.
        /// </summary>
        public static string GetFullPathSafe(string path)
        {
            if (Path.IsPathRooted(path))
            {
                return path;
            }

            return Path.GetFullPath(path);
        }
    }
}
