/*
 * Covers the Svn URL helpers and a round trip through a local repository made with svnadmin.
 * PathToUrl turns a local path into a file URL. UrlAppend joins segments with single slashes,
 * turning backslashes into slashes. Null or empty arguments throw ArgumentNullException. The round
 * trip imports a folder into trunk, exports it back and reads the commit message from svn log.
 */
using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class SvnTests : TempFolder
    {
        [Fact]
        public void PathToUrlAndUrlAppend_BuildRepositoryUrls()
        {
            var svn = DalmatianTools.Svn;

            Assert.Equal("file://" + Root, svn.PathToUrl(Root));
            Assert.Equal("file:///r/a/b/c", svn.UrlAppend("file:///r", "a", @"b\c/"));
            Assert.Equal("file:///r/a/b", svn.UrlAppend("file:///r/", @"a\b"));
        }

        [Fact]
        public void PathToUrlAndUrlAppend_RejectMissingValues()
        {
            var svn = DalmatianTools.Svn;

            Assert.Throws<ArgumentNullException>(() => svn.PathToUrl(null));
            Assert.Throws<ArgumentNullException>(() => svn.UrlAppend("", "a"));
            Assert.Throws<ArgumentNullException>(() => svn.UrlAppend("file:///r", null));
            Assert.Throws<ArgumentNullException>(() => svn.UrlAppend("file:///r", "a", ""));
        }

        [Fact]
        public void CreateRepositoryImportAndExport_RoundTripAFolder()
        {
            var svn = DalmatianTools.Svn;
            svn.SvnExePath = "/usr/bin/svn";
            svn.SvnAdminExePath = "/usr/bin/svnadmin";
            string repository = Path.Combine(Root, "repository");
            string trunk = svn.UrlAppend(svn.PathToUrl(repository), "trunk");
            Write(@"source/docs/readme.txt", "Read me");
            // The message holds double quotes and ends in a backslash, to show both reach svn
            // intact through the command line.
            string message = "Release \"1.0\" from C:\\";

            svn.CreateRepository(repository);
            svn.Import(Path.Combine(Root, "source"), trunk, message);
            svn.Export(trunk, Path.Combine(Root, "export"));

            Assert.Equal("Read me", File.ReadAllText(Path.Combine(Root, "export", "docs", "readme.txt")));
            Assert.Contains("<msg>" + message + "</msg>", Run("svn", "log --xml " + trunk, Root));

            // Local paths ending in '\' keep their closing quotes; here '\' is part of the name.
            string copy = Path.Combine(Root, "copy") + "\\";
            svn.Export(trunk, copy);
            // The exported copy is imported back under trunk/copy, and svn list must show its docs
            // folder.
            svn.Import(copy, svn.UrlAppend(trunk, "copy"), message);
            Assert.Contains("docs/", Run("svn", "list " + svn.UrlAppend(trunk, "copy"), Root));

            // Importing to a URL with no repository behind it must throw.
            Assert.Throws<Exception>(() => svn.Import(Path.Combine(Root, "source"), svn.UrlAppend(svn.PathToUrl(Root), "none"), message));
        }
    }
}
