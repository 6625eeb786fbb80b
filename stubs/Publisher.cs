// Stand-in for Microsoft Publisher's interop (no Publisher and no COM on this machine; see README).
// Only the members that MsPublisherMailMerge calls, working on text files through StubOffice.
using Stubs;

namespace Microsoft.Office.Interop.Publisher
{
    public class Window
    {
        public bool Visible { get; set; }
    }

    public class Application
    {
        public Window ActiveWindow { get; } = new Window();
        public string ActivePrinter { get; set; }

        public Document Open(string Filename)
        {
            return new Document(this, StubOffice.Read(Filename));
        }

        public void Quit()
        {
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Document
    {
        internal readonly Application publisher;
        internal readonly string text;
        public MailMerge MailMerge { get; }

        internal Document(Application aPublisher, string aText)
        {
            publisher = aPublisher;
            text = aText;
            MailMerge = new MailMerge(this);
        }

        public void PrintOut()
        {
            StubOffice.Print(publisher.ActivePrinter, text);
        }

        public void Close()
        {
        }
    }

    public class MailMerge
    {
        private readonly Document main;
        private string dataSource;

        internal MailMerge(Document aMain)
        {
            main = aMain;
        }

        public void OpenDataSource(string bstrDataSource)
        {
            StubOffice.Read(bstrDataSource);
            dataSource = bstrDataSource;
        }

        /// <summary>Merges into a new publication.</summary>
        public Document Execute(bool Pause)
        {
            // Pause is ignored, and StubOffice.Merge fills in only the first record of the data
            // file, whereas Publisher merges every record into the new publication.
            return new Document(main.publisher, StubOffice.Merge(main.text, dataSource));
        }
    }
}
