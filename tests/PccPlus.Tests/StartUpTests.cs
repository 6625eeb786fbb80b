/*
 * Drives `MainWindow` through its buttons against a settings file in the test folder. The file
 * chooses its own port and one group. Start must open that port and serve the group, Stop must
 * close it, and Save must write the settings back.
 */
using System.IO;
using System.Net.Sockets;
using PccPlus.UI;
using Xunit;

namespace PccPlus.Tests
{
    public class StartUpTests
    {
        [Fact]
        public void TheWindowLoadsTheSettingsAndStartsAndStopsTheService()
        {
            using (Service service = new Service())
            {
                int port = Service.FreePort();
                // The window reads this file, not the `Installation` that `Service` set up, so the
                // port and group G1 "Clinic" come from here.
                File.WriteAllText(Path.Combine(service.Dir, "PccPlusService.xml"),
                    "<PccPlusService ServicePort=\"" + port + "\"><PrintGroups><PrinterGroup Name=\"Clinic\" GroupID=\"G1\" /></PrintGroups></PccPlusService>");
                using (MainWindow window = new MainWindow(service.Dir))
                {
                    window.Show();
                    Service.Click(window, "Start");
                    Service.WaitUntilListening(port);
                    Assert.Equal(System.Tuple.Create("G1|Clinic", "0"), service.Session("PRINT_GRP_SYNC", null, port));
                    Service.Click(window, "Stop");
                    // A refused connection shows that Stop closed the listener.
                    Assert.Throws<SocketException>(() => new TcpClient("127.0.0.1", port));
                    // The file is deleted first so that the next assertion proves Save wrote it
                    // again.
                    File.Delete(Path.Combine(service.Dir, "PccPlusService.xml"));
                    Service.Click(window, "Save");
                    Assert.Contains("GroupID=\"G1\"", File.ReadAllText(Path.Combine(service.Dir, "PccPlusService.xml")));
                }
            }
        }
    }
}
