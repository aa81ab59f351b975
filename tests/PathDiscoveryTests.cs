/*
 * Checks the default tool paths chosen by freshly constructed Svn, SevenZip, Tfs and NuGet objects
 * rather than the shared DalmatianTools ones. The constructor points ProgramFiles,
 * ProgramFiles(x86) and ProgramW6432 at separate folders under Root and makes solution/src/bin the
 * working folder. Each test then decides which candidates exist by writing empty files. TempFolder
 * restores the variables and working folder afterwards.
 */
using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    /// <summary>
    /// The default tool paths are Windows paths; they resolve here only under MONO_IOMAP=all.
    /// </summary>
    public class PathDiscoveryTests : TempFolder
    {
        public PathDiscoveryTests()
        {
            Environment.SetEnvironmentVariable("ProgramFiles", Path.Combine(Root, "Program Files"));
            Environment.SetEnvironmentVariable("ProgramFiles(x86)", Path.Combine(Root, "Program Files (x86)"));
            Environment.SetEnvironmentVariable("ProgramW6432", Path.Combine(Root, "Program Files W6432"));
            Environment.CurrentDirectory = Directory.CreateDirectory(Path.Combine(Root, "solution", "src", "bin")).FullName;
        }

        [Fact]
        public void TheFirstExistingCandidateWins()
        {
            // Both folders hold svn.exe and SlikSvn must win as the earlier candidate; only
            // TortoiseSVN holds svnadmin.exe, so that lookup goes on to it.
            Write("Program Files/SlikSvn/bin/svn.exe", "");
            Write("Program Files/TortoiseSVN/bin/svn.exe", "");
            Write("Program Files/TortoiseSVN/bin/svnadmin.exe", "");

            var svn = new Svn();

            Assert.Contains("SlikSvn", svn.SvnExePath);
            Assert.Contains("TortoiseSVN", svn.SvnAdminExePath);
        }

        [Fact]
        public void ProgramFilesX86IsTheFallback()
        {
            // Only the x86 folder holds 7z.exe; GetFullPath puts the returned path in the same
            // form as the written one before comparing.
            string sevenZip = Write("Program Files (x86)/7-Zip/7z.exe", "");

            Assert.Equal(sevenZip, Path.GetFullPath(new SevenZip().SevenZipExePath));
        }

        [Fact]
        public void AWildcardMatchesAFolder()
        {
            string tf = Write("Program Files/Microsoft Visual Studio 10.0/Common7/IDE/TF.exe", "");

            Assert.Equal(tf, Path.GetFullPath(new Tfs().TfExePath));
        }

        [Fact]
        public void NuGetPackagesIsFoundThreeLevelsUp()
        {
            // From solution/src/bin, three levels up is Root, where packages is written.
            string nuGet = Write("packages/NuGet.CommandLine.6.12.5/tools/NuGet.exe", "");

            Assert.Equal(nuGet, Path.GetFullPath(new NuGet().NuGetPath));
        }
    }
}
