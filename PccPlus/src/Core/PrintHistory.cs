/*
 * PrintJob records which printer a job went to, a reference string from the caller and the local
 * time at construction. PrintHistory holds no state.
 */
using System;

namespace PccPlus.Core
{
    public class PrintHistory
    {
        public PrintHistory()
        {

        }
    }

    public class PrintJob
    {
        private Printer m_printer;
        private string m_referenceString;
        private DateTime m_timeStamp;

        public PrintJob(Printer aPrinter, string aReferenceString)
        {
            m_printer = aPrinter;
            m_referenceString = aReferenceString;
            // DateTime.Now is local time, so timestamps follow the machine's time zone.
            m_timeStamp = DateTime.Now;
        }

        public DateTime TimeStamp()
        {
            return m_timeStamp;
        }

        public Printer Printer()
        {
            return m_printer;
        }

        public string ReferenceString()
        {
            return m_referenceString;
        }
    }
}
