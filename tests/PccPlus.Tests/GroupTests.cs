/*
 * Tests printer groups three ways. The first test drives MainWindow through its named controls and
 * reads the saved PccPlusService.xml back. The second checks that PrinterGroup ignores priority
 * moves of a printer it doesn't hold. The third builds an Access database over ODBC, then checks
 * that the window's first start imports each group's printers ordered by Priority.
 */
using System.Collections;
using System.Data.Odbc;
using System.IO;
using System.Windows.Forms;
using PccPlus.Core;
using PccPlus.UI;
using Xunit;

namespace PccPlus.Tests
{
    public class GroupTests
    {
        private static T Find<T>(Form aWindow, string aName) where T : Control
        {
            return (T)aWindow.Controls.Find(aName, true)[0];
        }

        private static void SelectPrinter(Form aWindow, int anIndex)
        {
            TreeView groups = Find<TreeView>(aWindow, "Groups");
            // Nodes[0] is the only group; anIndex counts its printers in priority order.
            groups.SelectedNode = groups.Nodes[0].Nodes[anIndex];
        }

        private static string[] SavedPrinters(Service aService, string aGroup)
        {
            // Reads the file the Save button wrote, not the window's in-memory installation.
            PccPlusInstallation saved = PccPlusInstallation.LoadFromDocument(Path.Combine(aService.Dir, "PccPlusService.xml"));
            ArrayList names = new ArrayList();
            foreach (Printer printer in saved.FindPrinterGroup(aGroup).Printers())
                names.Add(printer.Name());
            return (string[])names.ToArray(typeof(string));
        }

        [Fact]
        public void GroupsKeptInTheWindowAreSavedWithTheirPrintersInOrder()
        {
            using (Service service = new Service())
            {
                // The printers must exist before the window is built, because the window fills its
                // printer list only in its constructor.
                foreach (string printer in new[] { "Alpha", "Beta", "Gamma" })
                    service.Status(printer, 0);
                using (MainWindow window = new MainWindow(service.Dir))
                {
                    window.Show();
                    Find<TextBox>(window, "GroupLabel").Text = "Clinic";
                    Find<TextBox>(window, "GroupId").Text = "G1";
                    Service.Click(window, "Add group");
                    foreach (string printer in new[] { "Alpha", "Beta", "Gamma" })
                    {
                        Find<ComboBox>(window, "InstalledPrinters").SelectedItem = printer;
                        Service.Click(window, "Add printer");
                    }
                    // Trace: [Alpha, Beta, Gamma]; Beta up gives [Beta, Alpha, Gamma]; removing
                    // index 1 drops Alpha, leaving [Beta, Gamma]; Beta up at the top and Gamma
                    // down at the bottom change nothing.
                    SelectPrinter(window, 1);
                    Service.Click(window, "Up");
                    SelectPrinter(window, 1);
                    Service.Click(window, "Remove printer");
                    SelectPrinter(window, 0);
                    Service.Click(window, "Up");
                    SelectPrinter(window, 1);
                    Service.Click(window, "Down");
                    Service.Click(window, "Save");
                }
                Assert.Equal(new[] { "Beta", "Gamma" }, SavedPrinters(service, "G1"));
            }
        }

        [Fact]
        public void MovingAPrinterThatIsNotInTheGroupLeavesTheGroupAsItWas()
        {
            PrinterGroup group = new PrinterGroup("Clinic", "G1");
            group.AddPrinter(new Printer("Alpha"));
            // Other is not in the group; the test expects neither move to change the list or
            // throw.
            group.IncreasePriority(new Printer("Other"));
            group.DecreasePriority(new Printer("Other"));
            // Relies on Printer comparing equal by value, since a new Printer("Alpha") stands for
            // the one added.
            Assert.Equal(new object[] { new Printer("Alpha") }, group.Printers().ToArray());
        }

        private static void Execute(OdbcConnection aConnection, string aSql, params object[] values)
        {
            using (OdbcCommand command = new OdbcCommand(aSql, aConnection))
            {
                foreach (object value in values)
                    command.Parameters.AddWithValue("", value);
                command.ExecuteNonQuery();
            }
        }

        [Fact]
        public void TheFirstStartImportsTheGroupsOfTheAccessDatabase()
        {
            using (Service service = new Service())
            {
                string database = Path.Combine(service.Dir, "IlcPrintSvc.mdb");
                using (OdbcConnection connection = new OdbcConnection("Driver={Microsoft Access Driver (*.mdb)};Dbq=" + database))
                {
                    connection.Open();
                    Execute(connection, "CREATE TABLE ILC_PrinterGroups (GroupId VARCHAR(20), GroupDesc VARCHAR(50))");
                    Execute(connection, "CREATE TABLE ILC_Printers (GroupId VARCHAR(20), Name VARCHAR(50), Priority INTEGER)");
                    Execute(connection, "INSERT INTO ILC_PrinterGroups VALUES (?, ?)", "G1", "Clinic");
                    // The quote in this id must survive the import, because the last assertion
                    // reads the group back by it.
                    Execute(connection, "INSERT INTO ILC_PrinterGroups VALUES (?, ?)", "O'Neil", "Ward");
                    // Rows go in out of priority order. G1's priorities 1, 2, 3 give First,
                    // Second, Third; O'Neil's 4 and 5 give Ward B, then Ward A.
                    foreach (object[] row in new[] { new object[] { "G1", "Second", 2 }, new object[] { "O'Neil", "Ward A", 5 },
                        new object[] { "G1", "First", 1 }, new object[] { "G1", "Third", 3 }, new object[] { "O'Neil", "Ward B", 4 } })
                        Execute(connection, "INSERT INTO ILC_Printers VALUES (?, ?, ?)", row);
                }
                // Building the window is enough: on a first start its constructor imports the
                // database and saves the settings.
                new MainWindow(service.Dir).Dispose();
                Assert.Equal(new[] { "First", "Second", "Third" }, SavedPrinters(service, "G1"));
                Assert.Equal(new[] { "Ward B", "Ward A" }, SavedPrinters(service, "O'Neil"));
            }
        }
    }
}
