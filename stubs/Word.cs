// Stand-in for Microsoft Word's interop (no Word and no COM on this machine; see README). Only the
// members that MsWordMailMerge calls, working on text files through StubOffice.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Stubs;

namespace Microsoft.Office.Interop.Word
{
    public enum WdAlertLevel { wdAlertsNone = 0 }
    public enum WdSaveFormat { wdFormatDocument = 0 }
    public enum WdOpenFormat { wdOpenFormatText = 4 }
    public enum WdMergeSubType { wdMergeSubTypeOther = 0 }

    public class Options
    {
        public bool UpdateLinksAtOpen { get; set; }
        public bool UpdateLinksAtPrint { get; set; }
    }

    public class Application
    {
        internal readonly List<Document> open = new List<Document>();
        public bool Visible { get; set; }
        public WdAlertLevel DisplayAlerts { get; set; }
        public string ActivePrinter { get; set; }
        public Options Options { get; } = new Options();
        public Documents Documents { get; }

        public Application()
        {
            Documents = new Documents(this);
        }

        public string Version
        {
            // Word reports its own installed version. This stub returns STUB_WORD_VERSION, or
            // "11.0" when the variable is unset, so tests can choose the version.
            get { return Environment.GetEnvironmentVariable("STUB_WORD_VERSION") ?? "11.0"; }
        }

        public Document ActiveDocument
        {
            get
            {
                if (open.Count == 0)
                    throw new COMException("This command is not available because no document is open.");
                return open[open.Count - 1];
            }
        }

        /// <summary>
        /// All three arguments are ignored: open documents are dropped without saving, and nothing
        /// closes, unlike Word, which quits.
        /// </summary>
        public void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            open.Clear();
        }
    }

    public class ApplicationClass : Application
    {
    }

    public class Documents
    {
        private readonly Application word;

        internal Documents(Application aWord)
        {
            word = aWord;
        }

        public Document Open(ref object FileName, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12,
            ref object o13, ref object o14, ref object o15)
        {
            return Open2000(ref FileName, ref o1, ref o2, ref o3, ref o4, ref o5, ref o6, ref o7, ref o8, ref o9, ref o10, ref o11);
        }

        public Document Open2000(ref object FileName, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11)
        {
            return new Document(word, StubOffice.Read((string)FileName));
        }
    }

    public class Document
    {
        internal readonly Application word;
        internal readonly string text;
        public MailMerge MailMerge { get; }

        internal Document(Application aWord, string aText)
        {
            word = aWord;
            text = aText;
            MailMerge = new MailMerge(this);
            Activate();
        }

        public void Activate()
        {
            word.open.Remove(this);
            word.open.Add(this);
        }

        public void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
        {
            word.open.Remove(this);
        }

        public void SaveAs2000(ref object FileName, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10)
        {
            // The format and other arguments are ignored, and the text is written as it stands,
            // where Word saves in the requested format.
            File.WriteAllText((string)FileName, text);
        }

        public void PrintOut(ref object Background, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12,
            ref object o13, ref object o14, ref object o15, ref object o16, ref object o17)
        {
            StubOffice.Print(word.ActivePrinter, text);
        }

        public void PrintOut2000(ref object Background, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12,
            ref object o13, ref object o14, ref object o15, ref object o16, ref object o17)
        {
            PrintOut(ref Background, ref o1, ref o2, ref o3, ref o4, ref o5, ref o6, ref o7, ref o8, ref o9, ref o10, ref o11,
                ref o12, ref o13, ref o14, ref o15, ref o16, ref o17);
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

        public void OpenDataSource(string Name, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12,
            ref object o13, ref object o14, ref object o15)
        {
            OpenDataSource2000(Name, ref o1, ref o2, ref o3, ref o4, ref o5, ref o6, ref o7, ref o8, ref o9, ref o10, ref o11,
                ref o12, ref o13);
        }

        public void OpenDataSource2000(string Name, ref object o1, ref object o2, ref object o3, ref object o4, ref object o5,
            ref object o6, ref object o7, ref object o8, ref object o9, ref object o10, ref object o11, ref object o12,
            ref object o13)
        {
            StubOffice.Read(Name);
            dataSource = Name;
        }

        /// <summary>The merged document becomes the ActiveDocument.</summary>
        public void Execute(ref object Pause)
        {
            // Pause is ignored, and only the data file's first record is merged, where Word merges
            // every record into the new document.
            new Document(main.word, StubOffice.Merge(main.text, dataSource));
        }
    }
}
