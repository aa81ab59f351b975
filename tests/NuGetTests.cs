/*
 * Tests nuspec editing and packing on a minimal manifest written into the temporary folder.
 * SetVersion and AddFile change the file on disk at once. A NuSpec from OpenNuSpec keeps its edits
 * in memory until Save. Both paths must add file elements in the manifest's own namespace and
 * refuse a manifest whose root namespace is not the nuspec one. Pack runs NuGet.exe from the test
 * output folder, and the resulting .nupkg is opened as a zip to check its entries and embedded
 * manifest.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;
using Xunit;

namespace DalmatianBuild.Tests
{
    public class NuGetTests : TempFolder
    {
        private const string NuSpecNamespace = "http://schemas.microsoft.com/packaging/2010/07/nuspec.xsd";

        /// <summary>
        /// The namespace parameter lets a test write the same manifest under a foreign namespace.
        /// </summary>
        private string WriteNuSpec(string xmlns = NuSpecNamespace)
        {
            return Write("Sample.nuspec",
                "<?xml version=\"1.0\"?>\n" +
                "<package xmlns=\"" + xmlns + "\">\n" +
                "  <metadata>\n" +
                "    <id>Sample</id>\n" +
                "    <version>1.0.0</version>\n" +
                "    <authors>Dalmatian</authors>\n" +
                "    <description>A sample package.</description>\n" +
                "  </metadata>\n" +
                "  <files />\n" +
                "</package>\n");
        }

        private static XmlElement FileElement(string nuSpecFile)
        {
            var doc = new XmlDocument();
            doc.Load(nuSpecFile);
            // WriteNuSpec leaves files empty, so its first child is the element the test added;
            // matching on LocalName finds files whatever namespace the document uses.
            return (XmlElement) doc.DocumentElement.ChildNodes.Cast<XmlNode>().Single(n => n.LocalName == "files").FirstChild;
        }

        [Fact]
        public void SetVersionAndAddFile_EditTheNuSpecOnDisk()
        {
            string file = WriteNuSpec();

            // Version(2, 3, 4) has three parts and is written as 2.3.4.
            DalmatianTools.NuGet.SetVersion(file, new Version(2, 3, 4));
            DalmatianTools.NuGet.AddFile(file, @"bin\Sample.dll", @"lib\net40");

            Assert.Contains("<version>2.3.4</version>", File.ReadAllText(file));
            XmlElement added = FileElement(file);
            // The added element must share the package namespace rather than land in no namespace.
            Assert.Equal(NuSpecNamespace, added.NamespaceURI);
            Assert.Equal(@"bin\Sample.dll", added.GetAttribute("src"));
            Assert.Equal(@"lib\net40", added.GetAttribute("target"));
        }

#pragma warning disable 612
        /// <summary>
        /// Warning 612, use of a member marked Obsolete without a message, is silenced for the
        /// tests up to the restore.
        /// </summary>
        [Fact]
        public void NuSpec_EditsInMemoryUntilSaved()
        {
            string file = WriteNuSpec();

            NuGet.NuSpec spec = DalmatianTools.NuGet.OpenNuSpec(file);
            Assert.Equal("1.0.0", spec.Version);
            spec.Version = "1.1.0";
            spec.AddFile("readme.txt", "content");
            // The file still holds 1.0.0 before Save, so the edits so far exist only in memory.
            Assert.Contains("<version>1.0.0</version>", File.ReadAllText(file));
            spec.Save();

            // A NuSpec read fresh from disk sees 1.1.0 because Save ran.
            Assert.Equal("1.1.0", new NuGet.NuSpec(file).Version);
            XmlElement added = FileElement(file);
            Assert.Equal(NuSpecNamespace, added.NamespaceURI);
            Assert.Equal("readme.txt", added.GetAttribute("src"));
        }

        [Fact]
        public void AManifestWithoutANuSpecNamespaceIsRejected()
        {
            string file = WriteNuSpec("urn:not-a-manifest");

            // Both the direct setter and opening the spec throw for the urn namespace.
            Assert.Throws<Exception>(() => DalmatianTools.NuGet.SetVersion(file, "2.0.0"));
            Assert.Throws<Exception>(() => DalmatianTools.NuGet.OpenNuSpec(file));
        }
#pragma warning restore 612

        [Fact]
        public void Pack_MakesAPackageWithTheVersionAndTheAddedFile()
        {
            string file = WriteNuSpec();
            Write("readme.txt", "Read me");
            DalmatianTools.NuGet.SetVersion(file, "2.3.4");
            DalmatianTools.NuGet.AddFile(file, "readme.txt", "content");
            // NuGet.exe is expected beside the test assembly in its output folder.
            DalmatianTools.NuGet.NuGetPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "NuGet.exe");

            // A trailing '\' must not swallow the closing quote.
            DalmatianTools.NuGet.Pack(file, Path.Combine(Root, "out") + "\\");

            // The package is named from id and version, Sample.2.3.4.nupkg. Its entries use
            // forward slashes, so the readme added under target content appears as
            // content/readme.txt.
            using (ZipArchive package = ZipFile.OpenRead(Path.Combine(Root, "out", "Sample.2.3.4.nupkg")))
            {
                Assert.Contains(package.Entries, e => e.FullName == "content/readme.txt");
                using (var reader = new StreamReader(package.GetEntry("Sample.nuspec").Open()))
                    Assert.Contains("<version>2.3.4</version>", reader.ReadToEnd());
            }
        }

        [Fact]
        public void Pack_ThrowsWhenNuGetPathPointsNowhere()
        {
            string file = WriteNuSpec();
            DalmatianTools.NuGet.NuGetPath = Path.Combine(Root, "missing", "NuGet.exe");

            // A NuGetPath to a missing file gives FileNotFoundException.
            Assert.Throws<FileNotFoundException>(() => DalmatianTools.NuGet.Pack(file, Root));
        }
    }
}
