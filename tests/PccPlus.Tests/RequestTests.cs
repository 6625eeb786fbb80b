/*
 * Checks the protocol's answers when the server has no data to upload. Each test builds its own
 * folder with `Service` and starts the server. It then runs one session per command and compares
 * the returned body and trailing text. The first test fills in printer groups, templates and a
 * file and expects each body with "0". The second leaves these out and expects no body with an
 * error code instead.
 */
using System;
using System.IO;
using Xunit;

namespace PccPlus.Tests
{
    public class RequestTests
    {
        [Fact]
        public void EachRequestAnswersWithItsBody()
        {
            using (Service service = new Service())
            {
                service.AddPrinter("G1", "Front");
                service.AddPrinter("G2", "Back");
                // The folder also holds Visit_header.txt and Visit_template.doc from the `Service`
                // constructor. Only the two "_template.doc" names are expected back, so notes.txt
                // and the header are not reported.
                File.WriteAllText(Path.Combine(service.Dir, "templates", "Card_template.doc"), "");
                File.WriteAllText(Path.Combine(service.Dir, "templates", "notes.txt"), "");
                string file = Path.Combine(service.Dir, "long.txt");
                // This is 1101 characters, more than one 600-byte read in `Service.Read`. The body
                // must therefore be joined from several replies, and the server must announce
                // "START^1101".
                File.WriteAllText(file, new string('x', 700) + "-" + new string('y', 400));
                service.Start();

                Tuple<string, string> about = service.Session("ABOUT");
                Assert.StartsWith("PCC+ Print Service~", about.Item1);
                Assert.Equal("0", about.Item2);
                Assert.Equal(Tuple.Create("G1|Group G1^G2|Group G2", "0"), service.Session("PRINT_GRP_SYNC"));
                Tuple<string, string> templates = service.Session("TEMPLATE_SYNC");
                string[] names = templates.Item1.Split('^');
                // The names are sorted because the test does not rely on the server's order.
                Array.Sort(names);
                Assert.Equal(new[] { "Card_template.doc", "Visit_template.doc" }, names);
                Assert.Equal("0", templates.Item2);
                Assert.Equal(Tuple.Create(File.ReadAllText(file), "0"), service.Session("FILE_SEND^" + file));
                // An unknown command gives no body and still ends with "0".
                Assert.Equal(Tuple.Create((string)null, "0"), service.Session("HELLO^there"));
            }
        }

        [Fact]
        public void RequestsWithNothingToSendAnswerTheirErrorCodes()
        {
            using (Service service = new Service())
            {
                File.Delete(Path.Combine(service.Dir, "templates", "Visit_template.doc"));
                service.Start();
                // With no groups, no templates and a missing file, the server answers -9, -10 and
                // -8 with no START.
                Assert.Equal(Tuple.Create((string)null, "-9"), service.Session("PRINT_GRP_SYNC"));
                Assert.Equal(Tuple.Create((string)null, "-10"), service.Session("TEMPLATE_SYNC"));
                Assert.Equal(Tuple.Create((string)null, "-8"), service.Session("FILE_SEND^" + Path.Combine(service.Dir, "absent.txt")));
            }
        }
    }
}
