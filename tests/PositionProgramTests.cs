/*
 * Runs the console program's Main in-process and checks two things. First, every position under
 * the named parent moves by one offset, so the first lands on the new position, other positions
 * stay and the old text is kept in a .bak file. Second, bad options are reported without a backup
 * being written.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Xunit;

namespace BuildTooling.Tests
{
    public class PositionProgramTests : TempFolderTest
    {
        static string RunMain(params string[] args)
        {
            // Main is found as a static non-public method of the type named Program in the
            // assembly that holds myPoint3D.
            var main = typeof(myPoint3D).Assembly.GetType("Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var output = new StringWriter();
            var (oldIn, oldOut) = (Console.In, Console.Out);
            // An empty input reader makes any console read end at once instead of waiting on the
            // test run.
            Console.SetIn(new StringReader(""));
            Console.SetOut(output);
            try { main.Invoke(null, new object[] { args }); }
            finally { Console.SetIn(oldIn); Console.SetOut(oldOut); }
            return output.ToString();
        }

        [Fact]
        public void Main_rebases_the_positions_under_the_parent_and_keeps_a_backup()
        {
            var original = "<scene><node><position>10 0 0</position></node><node><position>15 0 0</position></node>" +
                           "<camera><position>1 2 3</position></camera><node><position>25 5 0</position></node></scene>";
            var file = WriteFile("scene.xml", original);

            RunMain("-filename", file, "-newPos", "800 400 300", "-posElement", "position", "-posParentElement", "node");

            var positions = XDocument.Load(file).Descendants("position").Select(p => p.Value);
            // The first node moves from 10 0 0 to 800 400 300, an offset of 790 400 300, so 15 0 0
            // becomes 805 400 300 and 25 5 0 becomes 815 405 300. The camera's position is not
            // under a node, so it stays.
            Assert.Equal(new[] { "800 400 300", "805 400 300", "1 2 3", "815 405 300" }, positions);
            Assert.Equal(original, File.ReadAllText(file + ".bak"));
        }

        [Fact]
        public void Main_reports_an_option_given_without_its_value()
        {
            var file = WriteFile("scene.xml", "<scene><position>1 2 3</position></scene>");

            Assert.Contains("Error in parameters:", RunMain("-filename", file, "-newPos", "800 400 300", "-posElement"));
            Assert.Contains("Missing -newPos parameter", RunMain("-filename", file, "-posElement", "position"));
            Assert.False(File.Exists(file + ".bak"));
        }
    }
}
