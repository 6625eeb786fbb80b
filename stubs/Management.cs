// Stand-in for WMI's System.Management (mono's throws NotImplementedException; see README): a
// Win32_Printer query answers one object per printer folder under STUB_PRINTERS.
using System.Collections.Generic;
using System.IO;
using Stubs;

namespace System.Management
{
    public class PropertyData
    {
        public object Value { get; set; }
    }

    // Nothing here holds a resource; Dispose is there for the callers' using blocks.
    public class ManagementObject : IDisposable
    {
        public Dictionary<string, PropertyData> Properties { get; } = new Dictionary<string, PropertyData>();

        public void Dispose() {}
    }

    public class ManagementObjectCollection : List<ManagementObject>, IDisposable
    {
        public void Dispose() {}
    }

    public class ManagementObjectSearcher : IDisposable
    {
        private readonly string query;

        public ManagementObjectSearcher(string aQuery)
        {
            query = aQuery;
        }

        public ManagementObjectCollection Get()
        {
            if (query != "SELECT * FROM Win32_Printer")
                throw new NotSupportedException(query);
            ManagementObjectCollection printers = new ManagementObjectCollection();
            if (!Directory.Exists(StubOffice.PrintersFolder()))
                return printers;
            foreach (string folder in Directory.GetDirectories(StubOffice.PrintersFolder()))
            {
                ManagementObject printer = new ManagementObject();
                printer.Properties["Name"] = new PropertyData { Value = Path.GetFileName(folder) };
                printers.Add(printer);
            }
            return printers;
        }

        public void Dispose() {}
    }
}
