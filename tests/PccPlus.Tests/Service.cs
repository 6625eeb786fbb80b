/*
 * Gives each test its own application folder and a running `SocketServer`, plus a client for the
 * service's protocol. The constructor creates the folder, points the installation at it and picks
 * a free port. `AddPrinter` and `Status` then build groups and per-printer status files under the
 * folder that STUB_PRINTERS names. `Start` must come after this setup: it runs the server on a
 * thread and waits until its port accepts connections. `Session` then holds one conversation and
 * reads until the server closes it. `Dispose` stops the server and deletes the folder.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PccPlus.Core;
using PccPlus.Service;
using Xunit;

// The stand-ins read STUB_PRINTERS and STUB_WORD_VERSION from the process environment.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PccPlus.Tests
{
    /// <summary>
    /// An application folder of the test's own (data, templates, printers) and a real SocketServer
    /// on a free port, with a client for the service protocol.
    /// </summary>
    public class Service : IDisposable
    {
        /// <summary>
        /// A new GUID in "N" form (32 hex digits) keeps each instance's folder apart.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "pccplus-" + Guid.NewGuid().ToString("N"));
        public readonly PccPlusInstallation Installation = new PccPlusInstallation();
        private SocketServer m_server;

        public Service()
        {
            Directory.CreateDirectory(Path.Combine(Dir, "data"));
            Directory.CreateDirectory(Path.Combine(Dir, "templates"));
            Environment.SetEnvironmentVariable("STUB_PRINTERS", Path.Combine(Dir, "printers"));
            // Cleared so that a value set by an earlier test does not carry over.
            Environment.SetEnvironmentVariable("STUB_WORD_VERSION", null);
            Installation.ApplicationPath(Dir);
            Installation.m_servicePort = FreePort();
            // Visit: the header form's keys; its template merges name and chart.
            File.WriteAllText(Path.Combine(Dir, "templates", "Visit_header.txt"), "form^template^group^printer^name^chart\r\n");
            File.WriteAllText(Path.Combine(Dir, "templates", "Visit_template.doc"), "Name: «name» Chart: «chart»");
        }

        public static void Click(System.Windows.Forms.Form aWindow, string aButton)
        {
            ((System.Windows.Forms.Button)aWindow.Controls.Find(aButton, true)[0]).PerformClick();
        }

        public static int FreePort()
        {
            // Port 0 lets the system pick an unused port, which is read and then released for the
            // server to bind.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        /// <summary>Installs a printer (its folder) with a status, and gives it to the group, made when new.</summary>
        public void AddPrinter(string aGroup, string aName, int aStatus = 0, bool isInstalled = true)
        {
            PrinterGroup group = Installation.FindPrinterGroup(aGroup);
            if (group == null)
            {
                // A new group is named "Group " plus its ID, so "G1" gives "G1|Group G1" in
                // PRINT_GRP_SYNC.
                group = Installation.CreatePrinterGroup("Group " + aGroup, aGroup);
                Installation.AddPrinterGroup(group);
            }
            if (!group.Printers().Contains(new Printer(aName)))
                group.AddPrinter(Installation.CreatePrinter(aName));
            // With isInstalled false, no printer folder or status file is written.
            if (isInstalled)
                Status(aName, aStatus);
        }

        public void Status(string aPrinter, int aStatus)
        {
            Directory.CreateDirectory(Path.Combine(Dir, "printers", aPrinter));
            // The status is written as plain text, so 0 becomes "0".
            File.WriteAllText(Path.Combine(Dir, "printers", aPrinter, "status"), aStatus.ToString());
        }

        /// <summary>The printed documents of a printer.</summary>
        public List<string> Printed(string aPrinter)
        {
            // The stand-ins name each document after the time it was printed.
            string[] files = Directory.GetFiles(Path.Combine(Dir, "printers", aPrinter), "*.txt");
            Array.Sort(files);
            List<string> printed = new List<string>();
            foreach (string file in files)
                printed.Add(File.ReadAllText(file));
            return printed;
        }

        public Service Start()
        {
            m_server = Installation.CreateSocketServer();
            // The thread lets `Start` return. It is a background thread, so a server left running
            // does not keep the test process alive.
            new Thread(m_server.StartUp) { IsBackground = true }.Start();
            WaitUntilListening(Installation.ServicePort());
            return this;
        }

        public static void WaitUntilListening(int aPort)
        {
            // This tries up to 200 times, 25 ms apart, about 5 s in all. If the port never opens
            // it returns without failing, and the next `Session` fails to connect.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    new TcpClient("127.0.0.1", aPort).Close();
                    return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(25);
                }
            }
        }

        /// <summary>Prints a form in the header form: Visit's keys, with these values.</summary>
        public string PrintVisit(string aGroup, string aReference, string aName)
        {
            // For example, ("G1", "R7", "Ann") sends "Visit^Visit^%G1^R7;1^Ann^R7", one value per
            // header key.
            return Print("Visit^Visit^%" + aGroup + "^" + aReference + ";1^" + aName + "^" + aReference);
        }

        /// <summary>Sends START^length and the data in blocks of 512; returns all that follows STOP.</summary>
        public string Print(string aData, int aLength = -1)
        {
            // Passing `aLength` announces a length other than the data's real length. The result
            // is Item2, all the server wrote after STOP.
            return Session("START^" + (aLength < 0 ? aData.Length : aLength), aData).Item2;
        }

        /// <summary>One session: the body the server sent (or null) and all it wrote at the end.</summary>
        public Tuple<string, string> Session(string aCommand, string aData = null, int aPort = 0)
        {
            // An `aPort` of 0 means the installation's port; `StartUpTests` passes the port from
            // its own settings.
            using (TcpClient client = new TcpClient("127.0.0.1", aPort == 0 ? Installation.ServicePort() : aPort))
            {
                NetworkStream stream = client.GetStream();
                // With a 30 s timeout, a silent server makes the read throw instead of hanging the
                // test.
                stream.ReadTimeout = 30000;
                string body = null;
                Write(stream, aCommand);
                if (aData != null)
                {
                    Assert.Equal("1", Read(stream));
                    for (int i = 0; i < aData.Length; i += 512)
                    {
                        // Blocks are at most 512 characters, so 1101 characters go as 512, 512 and
                        // 77.
                        Write(stream, aData.Substring(i, Math.Min(512, aData.Length - i)));
                        Assert.Equal("1", Read(stream));
                    }
                    Write(stream, "STOP");
                }
                else
                {
                    string reply = Read(stream);
                    // A reply without "START^" means no body follows. The reply then begins the
                    // final text, such as "-9".
                    if (!reply.StartsWith("START^"))
                        return Tuple.Create(body, reply + ReadToEnd(stream));
                    string announced = reply;
                    StringBuilder received = new StringBuilder();
                    // This acknowledges the START and each block with "1" until "STOP" arrives.
                    for (Write(stream, "1"); (reply = Read(stream)) != "STOP"; Write(stream, "1"))
                        received.Append(reply);
                    Write(stream, "0");
                    body = received.ToString();
                    // The announced length must equal the number of characters received.
                    Assert.Equal(announced, "START^" + body.Length);
                }
                return Tuple.Create(body, ReadToEnd(stream));
            }
        }

        private static void Write(Stream aStream, string aText)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(aText);
            aStream.Write(bytes, 0, bytes.Length);
        }

        private static string Read(Stream aStream)
        {
            byte[] bytes = new byte[600];
            // This returns what one `Read` delivers, up to 600 bytes; a closed connection gives
            // "".
            return Encoding.ASCII.GetString(bytes, 0, aStream.Read(bytes, 0, bytes.Length));
        }

        private static string ReadToEnd(Stream aStream)
        {
            StringBuilder text = new StringBuilder();
            // This keeps reading until the server closes the connection.
            for (string part; (part = Read(aStream)).Length > 0; )
                text.Append(part);
            return text.ToString();
        }

        public void Dispose()
        {
            // `m_server` is null when `Start` was never called.
            if (m_server != null)
                m_server.Shutdown();
            Environment.SetEnvironmentVariable("STUB_WORD_VERSION", null);
            Directory.Delete(Dir, true);
        }
    }
}
