/*
 * Runs the Git wrapper against a repository that the constructor creates in the temporary folder,
 * with one commit holding readme.txt. User name and email are set in the repository itself so the
 * commit succeeds without a global identity.
 */
using System;
using System.IO;
using System.IO.Compression;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class GitTests : TempFolder
    {
        public GitTests()
        {
            DalmatianTools.Git.GitPath = "/usr/bin/git";
            Write("readme.txt", "Read me");
            Run("git", "init --quiet", Root);
            Run("git", "config user.name Dalmatian", Root);
            Run("git", "config user.email build@example.com", Root);
            Run("git", "add readme.txt", Root);
            Run("git", "commit --quiet --message=First", Root);
        }

        [Fact]
        public void TagTagListAndRevParse_TagTheHeadCommit()
        {
            var git = DalmatianTools.Git;

            // v1.0 is lightweight; v1.1 is annotated with a message and points at v1.0, the head
            // commit; v2.0 falls outside the v1.* pattern.
            git.Tag(Root, "v1.0");
            git.Tag(Root, "v1.1", true, "Release 1.1", "v1.0");
            git.Tag(Root, "v2.0");

            Assert.Equal(new[] { "v1.0", "v1.1" }, git.TagList(Root, "v1.*"));
            Assert.Equal(git.RevParse(Root, "HEAD"), git.RevParse(Root, "v1.0"));
            Assert.Contains("Release 1.1", Run("git", "cat-file tag v1.1", Root));
            // Creating a tag whose name already exists must throw.
            Assert.Throws<Exception>(() => git.Tag(Root, "v1.0"));
        }

        [Fact]
        public void Archive_WritesTheTreeAsAZip()
        {
            string output = Path.Combine(Root, "out", "release.zip");
            Directory.CreateDirectory(Path.GetDirectoryName(output));

            // The zip must hold only the committed readme.txt, not the untracked out folder that
            // receives the archive.
            DalmatianTools.Git.Archive(Root, output, "HEAD", format: "zip");

            using (ZipArchive zip = ZipFile.OpenRead(output))
                Assert.Equal("readme.txt", Assert.Single(zip.Entries).FullName);
        }
    }
}
