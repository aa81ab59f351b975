/*
 * Runs the Tfs wrapper with TfExePath set to the tf.sh script in the repository's stubs folder, on
 * a file written into a workspace folder under Root.
 */
using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class TfsTests : TempFolder
    {
        public TfsTests()
        {
            DalmatianTools.Tfs.TfExePath = Path.Combine(RepositoryRoot, "stubs", "tf.sh");
        }

        [Fact]
        public void CheckoutAddAndDelete_WorkOnTheWorkspace()
        {
            string file = Write("workspace/src/Program.cs", "");
            // The file starts read-only; after Checkout and Add it must be writable.
            File.SetAttributes(file, FileAttributes.ReadOnly);

            Assert.True(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));
            DalmatianTools.Tfs.Checkout(file);
            DalmatianTools.Tfs.Add(file);
            Assert.False(File.GetAttributes(file).HasFlag(FileAttributes.ReadOnly));

            // Deleting the folder with the recursive flag set must remove it from disk.
            DalmatianTools.Tfs.Delete(Path.GetDirectoryName(file), true);
            Assert.False(Directory.Exists(Path.GetDirectoryName(file)));
        }

        [Fact]
        public void AddOfAMissingItemOrAnEmptyItemspec_Throws()
        {
            Assert.Throws<Exception>(() => DalmatianTools.Tfs.Add(Path.Combine(Root, "missing.cs")));
            // A missing item throws a general Exception, while an empty itemspec throws
            // ArgumentNullException.
            Assert.Throws<ArgumentNullException>(() => DalmatianTools.Tfs.Add(""));
        }
    }
}
