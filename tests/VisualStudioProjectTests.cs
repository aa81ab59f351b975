/*
 * Checks that the VisualStudioProjects setters rewrite a property in every PropertyGroup of a
 * project file. The file repeats the same group twice and adds an ItemGroup whose item metadata is
 * also named OutputPath. The expected text swaps v2.0, bin and old.snk in both groups and leaves
 * the ItemGroup and RootNamespace as they were, so the setters must change only properties inside
 * PropertyGroup.
 */
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class VisualStudioProjectTests : TempFolder
    {
        [Fact]
        public void SetMethods_ChangeThePropertyInEveryPropertyGroup()
        {
            string group =
                "  <PropertyGroup>\n" +
                "    <TargetFrameworkVersion>v2.0</TargetFrameworkVersion>\n" +
                "    <OutputPath>bin</OutputPath>\n" +
                "    <AssemblyOriginatorKeyFile>old.snk</AssemblyOriginatorKeyFile>\n" +
                "    <RootNamespace>Sample</RootNamespace>\n" +
                "  </PropertyGroup>\n";
            string items = "  <ItemGroup>\n    <None Include=\"a.txt\">\n      <OutputPath>bin</OutputPath>\n    </None>\n  </ItemGroup>\n";
            string project = "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\n{0}</Project>";
            string file = Write("Sample.csproj", string.Format(project, group + group + items));
            var projects = DalmatianTools.VisualStudioProjects;

            // The v40 value must be written as v4.0.
            projects.SetTargetFrameworkVersion(file, VisualStudioProject.TargetFrameworkVersion.v40);
            projects.SetOutputPath(file, @"bin\Release");
            projects.SetAssemblyOriginatorKeyFile(file, "new.snk");

            // Matching >bin< with its brackets limits the swap to the OutputPath value.
            string changed = group.Replace("v2.0", "v4.0").Replace(">bin<", @">bin\Release<").Replace("old.snk", "new.snk");
            Assert.Equal(string.Format(project, changed + changed + items), File.ReadAllText(file));
        }
    }
}
