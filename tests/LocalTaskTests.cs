/*
 * Unit tests that run several build tasks directly on this machine and check what each returns,
 * what it reports through a RecordingEngine given as its build engine, and what it leaves on disk
 * under the test's Folder. Each task is created with its inputs set as properties and run with
 * Execute. The last test checks that a data set's JSON reads into DataSet and DataItem objects,
 * and that a data entry's extra properties are written back out when serialized again.
 */
using System;
using System.IO;
using System.Linq;
using Ionic.Zip;
using Microsoft.Build.Utilities;
using Newtonsoft.Json;
using Xamarin.Analysis.Tasks;
using Xamarin.Messaging.Tasks;
using Xamarin.VisualStudio.Build.Tasks;
using Xunit;

namespace BuildTooling.Tests
{
    public class LocalTaskTests : TempFolderTest
    {
        [Fact]
        public void EmitAnalysisResults_logs_each_result_as_a_warning_at_its_position()
        {
            var engine = new RecordingEngine();
            var result = new TaskItem("XA0001");
            result.SetMetadata("Category", "Usage");
            // The Problem text has spaces at both ends. The test checks it only with Contains, so
            // it passes whether or not the task trims them.
            result.SetMetadata("Problem", " The icon is missing. ");
            result.SetMetadata("File", "Info.plist");
            result.SetMetadata("Line", "3");

            Assert.True(new EmitAnalysisResults { BuildEngine = engine, Results = new[] { result } }.Execute());

            var warning = Assert.Single(engine.Warnings);
            Assert.Equal("XA0001", warning.Code);
            Assert.Equal("Info.plist", warning.File);
            // The Line metadata is the string "3", and the test expects the warning to carry it as
            // the number 3.
            Assert.Equal(3, warning.LineNumber);
            Assert.Contains("The icon is missing.", warning.Message);
        }

        [Fact]
        public void GenerateBuildSessionId_derives_an_id_or_keeps_the_given_one_and_sanitizes_the_app_name()
        {
            // The name "My App-2.0" is expected to become "MyApp2.0": the space and the hyphen are
            // dropped, while the letters, the digits and the dot stay.
            var generate = new GenerateBuildSessionId { BuildEngine = new RecordingEngine(), ProjectFullPath = "/src/App/App.csproj", ProjectName = "My App-2.0" };
            Assert.True(generate.Execute());
            // Only the presence of a derived id is checked, not its value.
            Assert.False(string.IsNullOrEmpty(generate.BuildSessionId));
            Assert.Equal("MyApp2.0", generate.BuildAppName);

            // A BuildSessionId that is set beforehand must come back unchanged. A project name
            // made only of characters that are dropped, such as "#!", must give an empty app name
            // rather than a failure.
            var pinned = new GenerateBuildSessionId { BuildEngine = new RecordingEngine(), ProjectFullPath = "/src/App/App.csproj", ProjectName = "#!", BuildSessionId = "pinned" };
            Assert.True(pinned.Execute());
            Assert.Equal("pinned", pinned.BuildSessionId);
            Assert.Equal("", pinned.BuildAppName);
        }

        [Fact]
        public void CreateArchiveDirectory_creates_a_folder_named_after_today()
        {
            var task = new CreateArchiveDirectory { BuildEngine = new RecordingEngine(), ArchiveBasePath = Path.Combine(Folder, "Archives") };

            Assert.True(task.Execute());

            // The expected folder is ArchiveBasePath joined with the local date in yyyy-MM-dd
            // form. The test also checks that the folder exists on disk.
            Assert.Equal(Path.Combine(Folder, "Archives", DateTime.Now.ToString("yyyy-MM-dd")), task.ArchiveRootDir);
            Assert.True(Directory.Exists(task.ArchiveRootDir));
        }

        [Fact]
        public void LocalUnzip_extracts_the_archive_or_fails_on_a_missing_one()
        {
            var zipPath = Path.Combine(Folder, "sample.zip");
            // The archive is built with Ionic.Zip and holds one entry inside a subfolder, so the
            // extraction has to recreate docs/ under the extraction path.
            using (var zip = new ZipFile())
            {
                zip.AddEntry("docs/readme.txt", "hello");
                zip.Save(zipPath);
            }
            var extracted = Path.Combine(Folder, "unzipped");

            Assert.True(new LocalUnzip { BuildEngine = new RecordingEngine(), ZipFilePath = zipPath, ExtractionPath = extracted }.Execute());
            Assert.Equal("hello", File.ReadAllText(Path.Combine(extracted, "docs", "readme.txt")));

            var engine = new RecordingEngine();
            // The second run points at a zip that was never written. The task must return false
            // and log exactly one error, and that error must name the missing file.
            Assert.False(new LocalUnzip { BuildEngine = engine, ZipFilePath = Path.Combine(Folder, "missing.zip"), ExtractionPath = extracted }.Execute());
            Assert.Contains("missing.zip", Assert.Single(engine.Errors));
        }

        [Fact]
        public void CopyLongPaths_copies_each_source_to_its_destination()
        {
            var source = WriteFile("Info.plist", "plist");
            var destination = Path.Combine(Folder, "copied", "Info.plist");
            // The source and destination items pair by position. The test does not create the
            // copied folder itself.
            var task = new CopyLongPaths { BuildEngine = new RecordingEngine(), SourceFiles = new[] { new TaskItem(source) }, DestinationFiles = new[] { new TaskItem(destination) } };

            Assert.True(task.Execute());

            Assert.Equal("plist", File.ReadAllText(destination));
            // CopiedFiles is expected to hold the destination item, not the source.
            Assert.Equal(destination, Assert.Single(task.CopiedFiles).ItemSpec);
        }

        [Fact]
        public void DataSet_reads_its_data_items_from_json()
        {
            // The first entry carries an extra "scale" property that DataItem does not declare.
            // The second entry has no extra property.
            var json = @"{ ""version"": 1, ""data"": [ { ""filename"": ""a.png"", ""universal-type-identifier"": ""public.png"", ""scale"": ""2x"" },
                                                   { ""filename"": ""b.pdf"", ""universal-type-identifier"": ""com.adobe.pdf"" } ] }";

            // The test expects DataSet to expose the "data" array as DataItems, keeping the order
            // of the array.
            var items = JsonConvert.DeserializeObject<DataSet>(json).DataItems.ToList();

            Assert.Equal(new[] { "a.png", "b.pdf" }, items.Select(i => i.Filename));
            Assert.Equal(new[] { "public.png", "com.adobe.pdf" }, items.Select(i => i.UniversalTypeIdentifier));
            // The "scale" property is kept by DataItem's JsonExtensionData field and is written
            // back when the item is serialized again.
            Assert.Contains(@"""scale"":""2x""", JsonConvert.SerializeObject(items[0]));
        }
    }
}
