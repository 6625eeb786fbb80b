/*
 * Holds a printer group with a label and an ID, whose list order is its priority. It is serialized
 * to XML with each Printer as a child element. Lookups use Printer.Equals, so printers match by
 * name. GetAvailablePrinter walks this order to pick the printer that follows one already used.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PccPlus.Core
{
    public class PrinterGroup
    {
        [XmlAttribute("Name")]
        public string m_label;

        [XmlAttribute("GroupID")]
        public string m_groupId;

        [XmlArray("Printers")]
        [XmlArrayItem("Printer", typeof(Printer))]
        public System.Collections.ArrayList m_printers = new System.Collections.ArrayList();

        public PrinterGroup()
        {
        }

        public PrinterGroup(string aLabel, string anId)
        {
            Label(aLabel);
            GroupId(anId);
        }

        public void RemovePrinter(Printer aPrinter)
        {
            m_printers.Remove(aPrinter);
        }

        public void DecreasePriority(Printer aPrinter)
        {
            int index = m_printers.IndexOf(aPrinter);
            if (index < 0)
            {
                return;
            }
            m_printers.Remove(aPrinter);
            // Moves the printer one step later. For example, with [A,B,C] and B the index is 1,
            // removal leaves [A,C], and insertion at Min(2,2) gives [A,C,B]. The last printer
            // stays in place because Min clamps to the shortened count.
            m_printers.Insert(Math.Min(index + 1, m_printers.Count), aPrinter);
        }

        public void IncreasePriority(Printer aPrinter)
        {
            int index = m_printers.IndexOf(aPrinter);
            if (index < 0)
            {
                return;
            }
            m_printers.Remove(aPrinter);
            // Moves the printer one step earlier. Max keeps the first printer at index 0.
            m_printers.Insert(Math.Max(index - 1, 0), aPrinter);
        }

        public void AddPrinter(Printer aPrinter)
        {
            m_printers.Add(aPrinter);
        }

        public System.Collections.ArrayList Printers()
        {
            return m_printers;
        }

        public void Label(string aString) { m_label = aString; }
        public string Label() { return m_label; }
        public string GroupId() { return m_groupId; }

        public void GroupId(string aString)
        {
            m_groupId = aString;
        }

        public Printer GetAvailablePrinter(Printer lastPrinterUsed)
        {
            // A printer not in the list gives -1, so the search starts at the first printer. After
            // the last printer the result is null.
            int lastprinterIndex = Printers().IndexOf(lastPrinterUsed);
            int nextindex = (lastprinterIndex + 1);

            if (Printers().Count > nextindex)
            {
                return Printers()[nextindex] as Printer;
            }

            return null;
        }
    }
}
