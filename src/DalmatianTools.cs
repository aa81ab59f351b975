/*
 * Holds one shared instance of each tool wrapper for build scripts, all created when the type is
 * first used. Because the Git, MSBuild and NuGet instances keep their executable paths in instance
 * fields, a path found or assigned through these fields is shared by every caller. MSBuild40 is
 * pinned to the 4.0 framework MSBuild.
 */
using System;

namespace DalmatianBuild
{
    public static class DalmatianTools
    {
        public static readonly Svn Svn = new Svn();
        public static readonly Git Git = new Git();
        public static readonly Tfs Tfs = new Tfs();
        public static readonly BuildConsole Console = new BuildConsole();
        public static readonly SevenZip SevenZip = new SevenZip();
        public static readonly NuGet NuGet = new NuGet();
        public static readonly MSBuild MSBuild40 = new MSBuild(MSBuild.MSBuildVersion.MSBuild40);
        public static readonly AssemblyInfoTools AssemblyInfoTools = new AssemblyInfoTools();
        public static readonly VisualStudioProject VisualStudioProjects = new VisualStudioProject();
    }
}
