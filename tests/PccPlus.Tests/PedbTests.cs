using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Reflection;
using PccPlus.PlugIn.Pedb;
using Xunit;

namespace PccPlus.Tests
{
    public class PedbTests
    {
        /// <summary>Pedb's fixed image folder, which under mono is a file-name prefix in the working directory.</summary>
        private static readonly string ImagePath = (string)typeof(Pedb)
            .GetField("imagePath", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(new Pedb());

        /// <summary>Prints a Visit form with this b1, with the plug-in and the blank chart images in place.</summary>
        private static string PrintWithB1(Service aService, string aB1)
        {
            File.Copy(typeof(Pedb).Assembly.Location, Path.Combine(aService.Dir, "data", "pedb_plugin.dll"));
            // Image.Save, unlike File.Copy under MONO_IOMAP, writes the name as it stands.
            foreach (string gif in Directory.GetFiles(Path.Combine(Path.GetDirectoryName(typeof(PedbTests).Assembly.Location), "data"), "*.gif"))
                using (Image image = Image.FromFile(gif))
                    image.Save(ImagePath + @"\" + Path.GetFileName(gif), ImageFormat.Gif);
            aService.AddPrinter("G1", "Front");
            aService.Start();
            return aService.Print(PrintTests.KeyValueForm("template", "Visit", "group", "G1", "printer", "1;1", "name", "Ann", "b1", aB1));
        }

        /// <summary>Whether a circle of radius 3 is drawn around the point: dark pixels 2 to 4 pixels from it.</summary>
        private static bool IsMarked(Bitmap aChart, double x, double y)
        {
            for (int dx = -4; dx <= 4; dx++)
                for (int dy = -4; dy <= 4; dy++)
                {
                    double distance = Math.Sqrt(dx * dx + dy * dy);
                    if (distance >= 2 && distance <= 4 && aChart.GetPixel((int)Math.Round(x) + dx, (int)Math.Round(y) + dy).R < 128)
                        return true;
                }
            return false;
        }

        private static void AssertMarks(string aChart, params double[] points)
        {
            using (Bitmap chart = new Bitmap(ImagePath + @"\" + aChart))
            {
                for (int i = 0; i < points.Length; i += 2)
                    Assert.True(IsMarked(chart, points[i], points[i + 1]), aChart + " at " + points[i] + "," + points[i + 1]);
                Assert.False(IsMarked(chart, points[0] + 40, points[1] + 40));
            }
        }

        [Fact]
        public void AnInfantsRecordsAreDrawnOnTheInfantCharts()
        {
            using (Service service = new Service())
            {
                // Age 3: height 20 and weight 6 on the weight/height chart, circumference 40 on the other.
                Assert.Equal("0", PrintWithB1(service, @"Ann\10\\Female\1\~3~20~~6~~40"));
                AssertMarks("WHGraph.bmp", 44 + 3 * 8.95, 569 - 20 * 25.3725, 44 + 3 * 8.95, 544 - 6 * 5.06);
                AssertMarks("FOCnBMI.bmp", 41 + 3 * 7.75, 825 - 40 * 14.79);
            }
        }

        [Fact]
        public void AChildsRecordsAreDrawnOnTheTwoToTwentyCharts()
        {
            using (Service service = new Service())
            {
                // Age 60: height 40 and weight 40 on the weight/length chart, BMI 16 on the BMI chart.
                Assert.Equal("0", PrintWithB1(service, @"Tom\120\\Male\\~60~40~~40~~16"));
                AssertMarks("WHGraph.bmp", 7 + 60 * 18.1 / 12, 554 - 40 * 3.43, 7 + 60 * 18.1 / 12, 674 - 40 * 3.41);
                AssertMarks("FOCnBMI.bmp", -4.8 + 60 * 15.73 / 12, 538 - 16 * 14.54);
            }
        }

        [Fact]
        public void AnAgeThatIsNotANumberStopsThePrintWithoutCharts()
        {
            using (Service service = new Service())
            {
                Assert.Equal("-13", PrintWithB1(service, @"Ann\ten\\Female\1\~3~20~~6~~40"));
                Assert.False(File.Exists(ImagePath + @"\WHGraph.bmp"));
                Assert.False(File.Exists(ImagePath + @"\FOCnBMI.bmp"));
                Assert.Empty(service.Printed("Front"));
            }
        }
    }
}
