/*
 * Exercises the 7-Zip wrapper through 7za on a source tree that mixes ordinary files with .git and
 * .svn folders and .user and .suo files. Archives are listed with ZipArchive, skipping folder
 * entries, whose Name is empty. The list is sorted ordinally so the expected arrays have a fixed
 * order.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class SevenZipTests : TempFolder
    {
        private readonly string m_Source;

        public SevenZipTests()
        {
            DalmatianTools.SevenZip.SevenZipExePath = "/usr/bin/7za";
            // Each file's content is its own relative name, so an extracted file shows which
            // source file it came from.
            foreach (string name in new[] { "a.txt", "sub/b.txt", ".git/config", "sub/.svn/entries", "Sample.csproj.user", "Sample.suo" })
                Write(Path.Combine("source", name), name);
            m_Source = Path.Combine(Root, "source");
        }

        private static string[] Files(string archive)
        {
            using (ZipArchive zip = ZipFile.OpenRead(archive))
                return zip.Entries.Where(e => e.Name != "").Select(e => e.FullName).OrderBy(n => n, StringComparer.Ordinal).ToArray();
        }

        [Fact]
        public void CreateZipAndExtract_LeaveOutVersionControlAndPerUserFiles()
        {
            string archive = Path.Combine(Root, "out.zip");

            DalmatianTools.SevenZip.CreateZip(m_Source, archive);
            DalmatianTools.SevenZip.Extract(archive, Path.Combine(Root, "extracted"));

            // By default only a.txt and sub/b.txt remain: the version control folders and per-user
            // files are left out.
            Assert.Equal(new[] { "a.txt", "sub/b.txt" }, Files(archive));
            Assert.Equal("sub/b.txt", File.ReadAllText(Path.Combine(Root, "extracted", "sub", "b.txt")));

            // A destination ending in '\' keeps its closing quote; here '\' is part of the name.
            DalmatianTools.SevenZip.Extract(archive, Path.Combine(Root, "copy") + "\\");
            Assert.Contains(Path.Combine(Root, "copy") + "\\", Directory.GetDirectories(Root));
        }

        [Fact]
        public void CreateZip_KeepsEverythingWhenBothFlagsAreOff_AndRefusesAnExistingArchive()
        {
            string archive = Path.Combine(Root, "all.zip");

            // With both flags false all six files are kept; ordinal order puts '.' and capital S
            // before lowercase a.
            DalmatianTools.SevenZip.CreateZip(m_Source, archive, false, false);

            Assert.Equal(new[] { ".git/config", "Sample.csproj.user", "Sample.suo", "a.txt", "sub/.svn/entries", "sub/b.txt" }, Files(archive));
            // A second CreateZip onto an existing archive path throws IOException.
            Assert.Throws<IOException>(() => DalmatianTools.SevenZip.CreateZip(m_Source, archive));
        }
    }
}
