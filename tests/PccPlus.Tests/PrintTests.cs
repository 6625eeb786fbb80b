/*
 * Tests printing end to end. The Service helper sets up a folder and printers, starts the socket
 * service, sends forms, and lists what each printer received. Assertions cover the result codes,
 * how a group's printer is chosen and kept per reference, Word version handling, Publisher
 * templates, the plug-in print vote and the merge data files.
 */
using System;
using System.IO;
using PccPlus.Core;
using Xunit;

namespace PccPlus.Tests
{
    public class PrintTests
    {
        private const char RecordSeparator = (char)30;

        /// <summary>
        /// Joins key/value pairs with "^" and splits each key from its value with char 30;
        /// ("a","1","b","2") gives "a" + (char)30 + "1^b" + (char)30 + "2". An odd last argument is
        /// dropped.
        /// </summary>
        public static string KeyValueForm(params string[] keysAndValues)
        {
            string[] pairs = new string[keysAndValues.Length / 2];
            for (int i = 0; i < pairs.Length; i++)
                pairs[i] = keysAndValues[2 * i] + RecordSeparator + keysAndValues[2 * i + 1];
            return string.Join("^", pairs);
        }

        [Fact]
        public void BothFormsPrintTheMergedTemplateOnTheFirstReadyPrinterOfTheGroup()
        {
            using (Service service = new Service())
            {
                service.AddPrinter("G1", "Front");
                service.AddPrinter("G1", "Back");
                service.Start();
                Assert.Equal("0", service.PrintVisit("G1", "1001", "Jane Doe"));
                // A group sent as "x%G1" still reaches G1, since both forms land on Front.
                Assert.Equal("0", service.Print(KeyValueForm("template", "Visit", "group", "x%G1", "printer", "1002;1", "name", "Bob", "chart", "1002")));
                Assert.Equal(new[] { "Name: Jane Doe Chart: 1001", "Name: Bob Chart: 1002" }, service.Printed("Front").ToArray());
                // Front is added first and is ready, so Back gets nothing.
                Assert.Empty(service.Printed("Back"));
            }
        }

        [Fact]
        public void ThePrinterIsChosenInGroupOrderAndKeptForTheReference()
        {
            using (Service service = new Service())
            {
                // Trace: Missing and Jammed are passed over and Ward prints "First". Once Jammed
                // is ready, reference 1001 still goes to Ward, while the new reference 1002 takes
                // Jammed, the first ready printer in order.
                service.AddPrinter("G1", "Missing", 0, false);
                service.AddPrinter("G1", "Jammed", 2);
                service.AddPrinter("G1", "Ward");
                service.AddPrinter("G2", "Gone", 0, false);
                service.Start();
                Assert.Equal("0", service.PrintVisit("G1", "1001", "First"));
                service.Status("Jammed", 0);
                Assert.Equal("0", service.PrintVisit("G1", "1001", "Second"));
                Assert.Equal(2, service.Printed("Ward").Count);
                Assert.Equal("0", service.PrintVisit("G1", "1002", "Other"));
                Assert.Single(service.Printed("Jammed"));

                service.Status("Ward", 2);
                // With its kept printer Ward no longer ready, reference 1001 fails with -11 rather
                // than moving to Jammed.
                Assert.Equal("-11", service.PrintVisit("G1", "1001", "Third"));
                Assert.Equal("-3", service.PrintVisit("G9", "1001", "Nobody"));
                // An unknown group gives -3; a group whose only printer is missing gives -2.
                Assert.Equal("-2", service.PrintVisit("G2", "1003", "Nobody"));
            }
        }

        [Fact]
        public void AWrongLengthOrAMissingTemplateFails()
        {
            using (Service service = new Service())
            {
                service.AddPrinter("G1", "Front");
                service.Start();
                string form = "Visit^Visit^%G1^1001;1^Jane^1001";
                // A declared length one longer than the form gives the combined code "-6-7".
                Assert.Equal("-6-7", service.Print(form, form.Length + 1));
                // Word could not open the template: its COM error, not one from quitting Word.
                Assert.Equal("-12", service.Print(KeyValueForm("template", "Absent", "group", "G1", "printer", "1;1")));
                Assert.Empty(service.Printed("Front"));
            }
        }

        [Fact]
        public void Word2000ConvertsTheDataFileAndOtherVersionsAreRefused()
        {
            using (Service service = new Service())
            {
                service.AddPrinter("G1", "Front");
                service.Start();
                // The Word stub's Version reads this variable; "9.0" sends the merge down the Word
                // 2000 path.
                Environment.SetEnvironmentVariable("STUB_WORD_VERSION", "9.0");
                Assert.Equal("0", service.PrintVisit("G1", "1001", "Jane Doe"));
                Assert.Equal("Name: Jane Doe Chart: 1001", service.Printed("Front")[0]);
                // On that path the data file is converted to headdata.txt.doc and the text file is
                // gone.
                Assert.True(File.Exists(Path.Combine(service.Dir, "data", "headdata.txt.doc")));
                Assert.False(File.Exists(Path.Combine(service.Dir, "data", "headdata.txt")));

                Environment.SetEnvironmentVariable("STUB_WORD_VERSION", "12.0");
                Assert.Equal("-1", service.PrintVisit("G1", "1001", "Jane Doe"));
                // Version "12.0" is refused with -1, and Front still holds only the earlier print.
                Assert.Single(service.Printed("Front"));
            }
        }

        [Fact]
        public void APublisherFormPrintsMerged()
        {
            using (Service service = new Service())
            {
                service.AddPrinter("G1", "Front");
                // The ".pub" extension selects Publisher, and «name» is replaced by the form's
                // value.
                File.WriteAllText(Path.Combine(service.Dir, "templates", "Card.pub"), "Card for «name»");
                service.Start();
                Assert.Equal("0", service.Print(KeyValueForm("template", "Card.pub", "group", "G1", "printer", "7;1", "name", "Ann")));
                Assert.Equal(new[] { "Card for Ann" }, service.Printed("Front").ToArray());
            }
        }

        private class NoPrint : PccTemplatePlugInBase
        {
            public override bool RequiresPrint()
            {
                return false;
            }
        }

        [Fact]
        public void TheFormIsPrintedWhenAPlugInOrNoPlugInAsksForIt()
        {
            PccPlugPlugInCollection plugIns = new PccPlugPlugInCollection();
            // With no plug-ins the collection asks for a print; one plug-in refusing turns this
            // off, and adding PccDefaultFormProcessor, which asks, turns it back on.
            Assert.True(plugIns.RequiresPrint());
            plugIns.AddPlugIn(new NoPrint());
            Assert.False(plugIns.RequiresPrint());
            plugIns.AddPlugIn(new PccDefaultFormProcessor());
            Assert.True(plugIns.RequiresPrint());
        }

        [Fact]
        public void TheDataFileHoldsTheValuesAndTheHeaderFileTheKeys()
        {
            using (Service service = new Service())
            {
                MergeDataList list = new MergeDataList();
                list.AddAll(new[] { "name", "chart", "visit" }, new[] { "Jane", "1001", "V7" });
                PccPlusTemplate template = service.Installation.CreateTemplate("Visit");
                // The data file holds the values, a CRLF, then a row of three empty fields ("^^")
                // ending in LF; the header file holds the keys with the same empty row, using LF
                // throughout.
                Assert.Equal("Jane^1001^V7\r\n^^\n", File.ReadAllText(list.WriteDataFile(template)));
                Assert.Equal("name^chart^visit\n^^\n", File.ReadAllText(list.WriteHeaderFile(template)));
            }
        }
    }
}
