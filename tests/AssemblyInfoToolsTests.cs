/*
 * Checks how AssemblyInfoTools rewrites version attributes in an AssemblyInfo.cs written into the
 * test's temporary folder. SetAllVersions must stamp each of AssemblyVersion, AssemblyFileVersion
 * and AssemblyInformationalVersion that is present and leave other attributes as they are. The
 * single-attribute setters must throw when their attribute is missing or its value holds letters.
 */
using System;
using System.IO;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class AssemblyInfoToolsTests : TempFolder
    {
        private const string AllThree =
            "using System.Reflection;\n" +
            "[assembly: AssemblyTitle(\"Sample\")]\n" +
            "[assembly: AssemblyVersion(\"1.0.0.0\")]\n" +
            "[assembly: AssemblyFileVersion(\"1.0.0.0\")]\n" +
            "[assembly: AssemblyInformationalVersion(\"1.0.0.0\")]\n" +
            "[assembly: AssemblyCulture(\"\")]\n";

        [Fact]
        public void SetAllVersions_StampsEveryAttribute()
        {
            string file = Write("AssemblyInfo.cs", AllThree);

            DalmatianTools.AssemblyInfoTools.SetAllVersions(file, new Version(2, 1, 0, 5));

            Assert.Equal(AllThree.Replace("1.0.0.0", "2.1.0.5"), File.ReadAllText(file));
        }

        [Fact]
        public void SetAllVersions_StampsTheAttributesThatArePresent()
        {
            // The wildcard value 1.0.* is replaced whole, and the "1.0" in AssemblyTitle stays
            // because only version attributes are rewritten.
            string file = Write("AssemblyInfo.cs", "[assembly: AssemblyVersion(\"1.0.*\")]\n[assembly: AssemblyTitle(\"1.0\")]\n");

            DalmatianTools.AssemblyInfoTools.SetAllVersions(file, "3.0.0.0");

            Assert.Equal("[assembly: AssemblyVersion(\"3.0.0.0\")]\n[assembly: AssemblyTitle(\"1.0\")]\n", File.ReadAllText(file));
        }

        [Fact]
        public void SetAllVersions_ThrowsWhenNoAttributeIsPresent()
        {
            // A version-like value inside AssemblyTitle does not count, so the call throws with a
            // message naming AssemblyVersion.
            string file = Write("AssemblyInfo.cs", "[assembly: AssemblyTitle(\"1.0.0.0\")]\n");

            var ex = Assert.Throws<Exception>(() => DalmatianTools.AssemblyInfoTools.SetAllVersions(file, "2.0.0.0"));
            Assert.Contains("No AssemblyVersion", ex.Message);
        }

        [Fact]
        public void SetMethods_ThrowWhenTheirAttributeIsMissingOrHoldsLetters()
        {
            // AssemblyVersion holds letters, so setting it throws, while AssemblyFileVersion
            // beside it can still be set on its own.
            string file = Write("AssemblyInfo.cs", "[assembly: AssemblyVersion(\"1.0-beta\")]\n[assembly: AssemblyFileVersion(\"1.0.0.0\")]\n//\n");
            var tools = DalmatianTools.AssemblyInfoTools;

            Assert.Throws<Exception>(() => tools.SetAssemblyVersion(file, new Version(2, 0)));
            // new Version(2, 0) is written as 2.0, with two parts, not padded to four, as the
            // final assertion shows.
            tools.SetAssemblyFileVersion(file, new Version(2, 0));
            // An empty file has no AssemblyFileVersion at all, which also throws.
            Assert.Throws<Exception>(() => tools.SetAssemblyFileVersion(Write("Empty.cs", ""), "2.0"));

            Assert.Equal("[assembly: AssemblyVersion(\"1.0-beta\")]\n[assembly: AssemblyFileVersion(\"2.0\")]\n//\n", File.ReadAllText(file));
        }
    }
}
