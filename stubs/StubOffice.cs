// Shared by the Word and Publisher stand-ins (see README): documents are text files, a merge
// replaces each «field» with its value, and printing writes the text as a new file into the
// printer's folder under STUB_PRINTERS (default: printers in the working directory).
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Stubs
{
    public static class StubOffice
    {
        public static string PrintersFolder()
        {
            return Environment.GetEnvironmentVariable("STUB_PRINTERS") ?? "printers";
        }

        public static string Read(string aPath)
        {
            if (!File.Exists(aPath))
                throw new COMException("This file could not be found: " + aPath);
            return File.ReadAllText(aPath);
        }

        /// <summary>The data file holds the field names on its first line, the values on its second, split at ^.</summary>
        public static string Merge(string aText, string aDataFile)
        {
            string[] lines = Read(aDataFile).Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
            string[] names = lines[0].Split('^');
            string[] values = lines.Length > 1 ? lines[1].Split('^') : new string[0];
            for (int i = 0; i < names.Length; i++)
                aText = aText.Replace("«" + names[i] + "»", i < values.Length ? values[i] : "");
            return aText;
        }

        public static void Print(string aPrinter, string aText)
        {
            string folder = Path.Combine(PrintersFolder(), aPrinter ?? "");
            if (string.IsNullOrEmpty(aPrinter) || !Directory.Exists(folder))
                throw new COMException("There is no printer named " + aPrinter);
            File.WriteAllText(Path.Combine(folder, DateTime.Now.Ticks + "-" + Guid.NewGuid().ToString("N") + ".txt"), aText);
        }
    }
}
