/*
 * Builds small MSBuild projects through xbuild, filling the Rebuild target of Project with one
 * task. One task writes $(Configuration) to built.txt, so the test can read back the configuration
 * Build passed. Another raises an Error task to make the build fail.
 */
using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class MSBuildTests : TempFolder
    {
        private const string Project = "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n  <Target Name=\"Rebuild\">\n    {0}\n  </Target>\n</Project>\n";

        public MSBuildTests()
        {
            DalmatianTools.MSBuild40.MSBuildPath = "/usr/bin/xbuild";
        }

        [Fact]
        public void Build_RebuildsWithTheConfigurationPassed()
        {
            string project = Write("Sample.proj", string.Format(Project, "<WriteLinesToFile File=\"built.txt\" Lines=\"$(Configuration)\" Overwrite=\"true\" />"));

            DalmatianTools.MSBuild40.Build(project, "Staging");

            // The relative file lands beside the project in Root, and Trim drops the line ending
            // WriteLinesToFile adds.
            Assert.Equal("Staging", File.ReadAllText(Path.Combine(Root, "built.txt")).Trim());
        }

        [Fact]
        public void Build_ThrowsWhenTheBuildFailsOrTheFileIsMissing()
        {
            string project = Write("Broken.proj", string.Format(Project, "<Error Text=\"broken\" />"));

            Assert.Throws<Exception>(() => DalmatianTools.MSBuild40.Build(project));
            // A missing project file gives FileNotFoundException, unlike the general Exception
            // from a failing build.
            Assert.Throws<FileNotFoundException>(() => DalmatianTools.MSBuild40.Build(Path.Combine(Root, "Missing.proj")));
        }
    }
}
