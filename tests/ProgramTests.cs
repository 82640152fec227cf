/*
 * Runs the two wind-renderer programs' entry points in process and captures what they print. It
 * then reads the written feature class as tab-separated text, whose header names fields as
 * NAME[:TYPE], and checks the speed labels, rounded values and layer file lines against input with
 * known speeds. Each test object owns a temporary folder that Dispose removes. Parallel test runs
 * are turned off because Console.SetOut swaps one process-wide writer.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace WindRenderer.Tests
{
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes into its own empty
        /// folder.
        /// </summary>
        readonly string folder = Directory.CreateTempSubdirectory("wind").FullName;

        public void Dispose() => Directory.Delete(folder, true);

        /// <summary>Runs a program's entry point as its start command does, and returns what it printed.</summary>
        static string Run(string program, params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // DoNotWrapExceptions lets a program's own exception reach the caller instead of a
                // TargetInvocationException, so Assert.Throws can name the real type.
                Assembly.Load(program).EntryPoint.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { args }, null);
            }
            finally
            {
                // Restoring in finally keeps a throwing program from leaving later output captured
                // in this StringWriter.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        /// <summary>One field's values, read from a feature class file, its header naming fields as NAME[:TYPE].</summary>
        static string[] Column(string featureClass, string field)
        {
            string[][] lines = File.ReadAllLines(featureClass).Select(l => l.Split('\t')).ToArray();
            // Only the part before ':' is compared, so a header entry "Speed:Double" matches the
            // field "Speed".
            int index = Array.FindIndex(lines[0], f => f.Split(':')[0] == field);
            // Skipping the header row keeps the result in feature order, one value per row.
            return lines.Skip(1).Select(r => r[index]).ToArray();
        }

        static void AssertLayerFile(string layerFile, string rotationField)
        {
            string[] lines = File.ReadAllLines(layerFile);
            Assert.Contains("Name\tWindVelocity", lines);
            Assert.Contains("Field\tWindSpeedT", lines);
            // The layer file must hold exactly 28 class lines.
            Assert.Equal(28, lines.Count(l => l.StartsWith("Value\t")));
            Assert.Contains("Value\tCalm Wind\tCircle 4\t8", lines);
            Assert.Contains(lines, l => l.StartsWith("Value\tWind Speed--135K\tWind Speed--135K\t"));
            Assert.Contains("RotationField\t" + rotationField, lines);
            Assert.Contains("RotationType\tesriRotateSymbolGeographic", lines);
        }

        [Theory]
        [InlineData("out/wind.shp", "de-DE")]
        [InlineData("out/w.gdb/Wind", "")]
        [InlineData("out/w.mdb/Wind", "")]
        [InlineData("out/wind", "")]
        public void CreateWindRendererLayerFileLabelsSpeedClasses(string output, string culture)
        {
            // A culture with a decimal comma must not reach the where clauses.
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(culture);
            string input = Path.Combine(folder, "points.shp");
            // The speeds span each class edge: 2.5 and 2.6 fall on either side of the calm
            // boundary, and the empty value checks a row with no speed.
            string[] speeds = { "0", "2.5", "2.6", "7.5", "64", "132.5", "140", "" };
            // Row i gets FID and X equal to i, Y 0 and direction i*40, so the row for 7.5 is
            // "3\t3\t0\t7.5\t120".
            File.WriteAllLines(input, new[] { "FID\tX\tY\tSpeed\tDir" }.Concat(speeds.Select((s, i) => i + "\t" + i + "\t0\t" + s + "\t" + i * 40)));
            string features = Path.Combine(folder, output);
            string[] args = { input, "Speed", "Dir", features, Path.Combine(folder, "out/wind") };

            Run("CreateWindRendererLayerFile", args);
            // The second run writes over the first run's outputs, and only its printed text and
            // results are checked.
            string printed = Run("CreateWindRendererLayerFile", args);

            Assert.Contains("Step 5/5", printed);
            // Tracing the labels gives 0 and 2.5 as Calm Wind, 2.6 and 7.5 as 5K, 64 as 65K, 132.5
            // as 130K and 140 as 135K, and the empty speed gives an empty label.
            Assert.Equal(new[] { "Calm Wind", "Calm Wind", "Wind Speed--5K", "Wind Speed--5K", "Wind Speed--65K", "Wind Speed--130K", "Wind Speed--135K", "" },
                Column(features, "WindSpeedT"));
            // The layer path was passed without an extension, and the program adds ".lyr".
            string layerFile = Path.Combine(folder, "out/wind.lyr");
            Assert.Contains("DataSource\t" + features, File.ReadAllLines(layerFile));
            AssertLayerFile(layerFile, "Dir");
        }

        [Fact]
        public void CreateWindRendererLayerFileThrowsWithoutLayerFileArgument()
        {
            // Only four arguments are passed, so the program's read of the fifth throws.
            Assert.Throws<IndexOutOfRangeException>(() => Run("CreateWindRendererLayerFile", "in.shp", "Speed", "Dir", "out.shp"));
        }

        [Theory]
        [InlineData("out/wind.shp", "false", "1", 6, "de-DE")]
        [InlineData("out/w.gdb/Wind", "false", "1", 6, "")]
        [InlineData("out/wind", "false", "1", 6, "")]
        [InlineData("out/wind.shp", "true", "#", 12, "")]
        public void WindRendererInCSharpClassifiesNetCdfWind(string output, string everyHour, string hour, int rows, string culture)
        {
            CultureInfo.CurrentCulture = CultureInfo.GetCultureInfo(culture);
            // data/dir.nc keeps ProjectionHr fixed-size, data/speed.nc as the record dimension.
            // Hour 1 holds speeds 0, 2.5, 7.4, 64, 132.5, 140 and directions 10.2, 90, 180.7, 270,
            // 359.4, 45; hour 0 speeds 1, 3, 8, 13, 140, 0 and directions 1 to 6.
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            string features = Path.Combine(folder, output);
            string layerFile = Path.Combine(folder, "out/wind");

            // Hour "#" with every-hour "true" reads both hours, giving 12 rows instead of 6.
            string printed = Run("WindRendererInCSharp", Path.Combine(data, "dir.nc"), Path.Combine(data, "speed.nc"), features, layerFile, everyHour, hour);

            Assert.Contains("Step 15/15", printed);
            Assert.Equal(rows, Column(features, "WindSpeed").Length);
            // Hour 1's rows come last, and its directions are rounded, for example 180.7 to 181
            // and 359.4 to 359.
            Assert.Equal(new[] { "10", "90", "181", "270", "359", "45" }, Column(features, "WindDir").TakeLast(6));
            // Rounded speeds follow the classes: 2.5 becomes 0, 7.4 becomes 5 and 140 becomes 135.
            Assert.Equal(new[] { "0", "0", "5", "65", "130", "135" }, Column(features, "WindSpeed").TakeLast(6));
            Assert.Equal(new[] { "Calm Wind", "Calm Wind", "Wind Speed--5K", "Wind Speed--65K", "Wind Speed--130K", "Wind Speed--135K" },
                Column(features, "WindSpeedT").TakeLast(6));
            // Apart from layer files, the output folder must hold only the feature class.
            Assert.Equal(new[] { features }, Directory.GetFiles(Path.GetDirectoryName(features)).Where(f => !f.EndsWith(".lyr")));
            AssertLayerFile(layerFile + ".lyr", "WindDir");
        }

        [Fact]
        public void WindRendererInCSharpThrowsOnNonNumericHour()
        {
            // The hour "x" cannot be parsed as a number.
            Assert.Throws<FormatException>(() => Run("WindRendererInCSharp", "dir.nc", "speed.nc", "out.shp", "out", "false", "x"));
        }
    }
}
