using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class MSTestTests : TempFolder
    {
        private const string MSTestExe = @"C:\Program Files (x86)\Microsoft Visual Studio 10.0\Common7\IDE\MSTest.exe";

        /// <summary>
        /// Mono looks up the fixed Windows name on PATH, then runs its slash form below that folder,
        /// so the folder first on PATH holds both, each a link to the stand-in.
        /// </summary>
        public MSTestTests()
        {
            string stub = Path.Combine(RepositoryRoot, "stubs", "MSTest.sh");
            string slashForm = Path.Combine(Root, MSTestExe.Replace('\\', '/'));
            Directory.CreateDirectory(Path.GetDirectoryName(slashForm));
            Run("ln", string.Format("-s \"{0}\" \"{1}\"", stub, slashForm), Root);
            Run("ln", string.Format("-s \"{0}\" \"{1}\"", stub, MSTestExe), Root);
            Environment.SetEnvironmentVariable("PATH", Root + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));
        }

        [Fact]
        public void Test_RunsAnAssemblyContainer()
        {
            MSTest.Test(typeof(MSTest).Assembly.Location, "Fast");
        }

        [Fact]
        public void Test_ThrowsForANonAssemblyOrAMissingContainer()
        {
            var ex = Assert.Throws<Exception>(() => MSTest.Test(Write("notes.txt", "not an assembly")));
            Assert.Contains("non-zero exit code", ex.Message);

            Environment.SetEnvironmentVariable("PATH", "");
            Assert.Throws<FileNotFoundException>(() => MSTest.Test(Path.Combine(Root, "Missing.dll")));
        }
    }
}
