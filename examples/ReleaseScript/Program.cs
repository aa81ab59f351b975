/*
 * Builds a release from a copy of the Sample folder placed under release/Sample next to the
 * running program, so stamping a version never edits the source files. It points the shared
 * DalmatianTools instances at xbuild, NuGet.exe and 7za. It asks for the next version, starting
 * from the one in the copied nuspec. It then stamps that version into AssemblyInfo.cs and the
 * nuspec before building, so the built assembly, the package and the zip all carry it.
 */
using System;
using System.IO;
using DalmatianBuild;

namespace ReleaseScript
{
    /// <summary>
    /// A release script: stamps the next version into a copy of the sample product, builds it,
    /// packs it with NuGet and zips its output.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            string baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            string release = Path.Combine(baseDirectory, "release");
            string product = Path.Combine(release, "Sample");

            // Removing the old release folder first leaves only this run's .nupkg for the lookup
            // at the end.
            if (Directory.Exists(release))
                Directory.Delete(release, true);
            Directory.CreateDirectory(product);
            // Only top-level files of Sample are copied; subfolders are not.
            foreach (string file in Directory.GetFiles(Path.Combine(baseDirectory, "Sample")))
                File.Copy(file, Path.Combine(product, Path.GetFileName(file)));

            DalmatianTools.MSBuild40.MSBuildPath = "/usr/bin/xbuild";
            DalmatianTools.NuGet.NuGetPath = Path.Combine(baseDirectory, "NuGet.exe");
            DalmatianTools.SevenZip.SevenZipExePath = "/usr/bin/7za";

            string nuSpec = Path.Combine(product, "Sample.nuspec");
            Version version = DalmatianTools.Console.PromptForVersionIncrement(new Version(new NuGet.NuSpec(nuSpec).Version));

            DalmatianTools.AssemblyInfoTools.SetAllVersions(Path.Combine(product, "AssemblyInfo.cs"), version);
            DalmatianTools.NuGet.SetVersion(nuSpec, version);
            DalmatianTools.MSBuild40.Build(Path.Combine(product, "Sample.csproj"));
            DalmatianTools.NuGet.Pack(nuSpec, release);

            string zip = Path.Combine(release, "Sample-" + version + ".zip");
            DalmatianTools.SevenZip.CreateZip(Path.Combine(product, "bin", "Release"), zip);

            Console.WriteLine("Released version {0}", version);
            Console.WriteLine("Package: {0}", Directory.GetFiles(release, "*.nupkg")[0]);
            Console.WriteLine("Zip: {0}", zip);
        }
    }
}
