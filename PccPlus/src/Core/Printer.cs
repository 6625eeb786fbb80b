/*
 * Represents one printer by its name, serialized as the XML attribute Name, and asks Windows
 * whether that printer exists and is ready. InstalledPrinters lists printers through WMI, while
 * IsInstalled, ActiveJobs and ActiveStatus open a spooler handle with OpenPrinter and close it
 * before returning. ActiveJobs and ActiveStatus use two calls: the first passes a null buffer to
 * learn the size needed, and the second fills unmanaged memory of that size. The bytes are then
 * marshaled into the structs declared here. IsAvailableToPrint combines a test of the printer's
 * status bits with a test of the first queued job. Equality and hashing use only the name.
 */
using System;
using System.Xml.Serialization;
using System.Security.Permissions;
using System.Collections;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace PccPlus.Core
{
    public class Printer
    {
        /// <summary>
        /// Name and Descriptor both read and write this field. It is public so that XmlSerializer
        /// can write it as an attribute.
        /// </summary>
        [XmlAttribute("Name")]
        public string m_descriptor;

    	#region api's
        //Windows API's

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public class PRINTER_STATUS_INFO
        {
            /// <summary>
            /// The field order mirrors the Windows PRINTER_INFO_2 structure that GetPrinter returns
            /// at level 2. This is a class rather than a struct so that Marshal.PtrToStructure can
            /// fill an existing instance. Strings are marshaled as ANSI pointers to match the
            /// GetPrinterA entry point.
            /// </summary>
            [MarshalAs(UnmanagedType.LPStr)]
            public string pServerName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrinterName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pShareName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPortName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDriverName;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pComment;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pLocation;
            public IntPtr pDevMode;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pSepFile;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pPrintProcessor;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pDatatype;
            [MarshalAs(UnmanagedType.LPStr)]
            public string pParameters;
            public IntPtr pSecurityDescriptor;
            public Int32 Attributes;
            public Int32 Priority;
            public Int32 DefaultPriority;
            public Int32 StartTime;
            public Int32 UntilTime;
            public Int32 Status;
            public Int32 cJobs;
            public Int32 AveragePPM;
        }

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct PRINT_JOB_INFO
        {
            /// <summary>
            /// Mirrors JOB_INFO_1, the layout EnumJobs returns at level 1. CharSet.Auto here
            /// matches the CharSet.Auto import of EnumJobs, so both sides use the same string
            /// width.
            /// </summary>
            public Int32 JobId;
            public String pPrinterName;
            public String pMachineName;
            public String pUserName;
            public String pDocument;
            public String pDatatype;
            public String pStatus;
            public Int32 Status;
            public Int32 Priority;
            public Int32 Position;
            public Int32 TotalPages;
            public Int32 PagesPrinted;
            public SYSTEMTIME Submitted;
        }

        /// <summary>
        /// Bound explicitly to the ANSI entry point, which is why the status class marshals its
        /// strings as LPStr. dwNeeded reports the byte count required when pPrinter is null or too
        /// small.
        /// </summary>
        [DllImport("winspool.Drv", EntryPoint = "GetPrinterA", 
            SetLastError = true, 
            CharSet = CharSet.Ansi, 
            ExactSpelling = true, 
            CallingConvention = CallingConvention.StdCall)]
        private static extern bool GetPrinter(IntPtr hPrinter, Int32 dwLevel, IntPtr pPrinter, Int32 dwBuf, out Int32 dwNeeded);
        
        [StructLayout(LayoutKind.Sequential)]
        public struct SYSTEMTIME
        {
            /// <summary>
            /// Eight 16-bit fields in the same order as the Win32 SYSTEMTIME, so the struct embeds
            /// directly in PRINT_JOB_INFO.
            /// </summary>
            public short wYear;
            public short wMonth;
            public short wDayOfWeek;
            public short wDay;
            public short wHour;
            public short wMinute;
            public short wSecond;
            public short wMilliseconds;
        }
        
        /// <summary>
        /// On success phPrinter receives a handle that must later be passed to ClosePrinter.
        /// IsInstalled treats a zero handle as failure.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern bool OpenPrinter(string pPrinterName, out IntPtr phPrinter, IntPtr pDefault);

        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern bool ClosePrinter(IntPtr hPrinter);

        /// <summary>
        /// Returns job records starting at index FirstJob. With a null or too small buffer it sets
        /// pcbNeeded, which ActiveJobs uses to size its second call.
        /// </summary>
        [DllImport("winspool.drv", CharSet = CharSet.Auto)]
        public static extern int EnumJobs(
            IntPtr hPrinter,         // handle to printer object
            int FirstJob,            // index of first job
            int NoJobs,              // number of jobs to enumerate
            int Level,               // information level
            IntPtr pInfo,            // job information buffer
            int cdBuf,               // size of job information buffer
            out int pcbNeeded,       // bytes received or required
            out int pcReturned       // number of jobs received
        );
        #endregion

            public Printer()
            { }

            public override bool Equals(object obj)
            {
                // Compares names only, so two Printer objects with the same name are equal.
                // ArrayList.IndexOf and Remove in PrinterGroup rely on this.
                return this.Name().Equals((obj as Printer).Name());
            }

            public override int GetHashCode()
            {
                // Hashes the same name that Equals compares, so equal printers always produce
                // equal hash codes.
                return this.Name().GetHashCode();
            }

            public Printer(string aName)
            {
                m_descriptor = aName;
            }

            public string Name()
            {
                return m_descriptor;
            }

            public static System.Collections.ArrayList InstalledPrinters()
            {
                ArrayList printers = new ArrayList();

                string wmiQuery = "SELECT * FROM Win32_Printer";
                // Queries the WMI Win32_Printer class. Each result is disposed right after its
                // Name property is read into a new Printer.
                using (System.Management.ManagementObjectSearcher wmiSearcher = new System.Management.ManagementObjectSearcher(wmiQuery))
                using (System.Management.ManagementObjectCollection wmiCollection = wmiSearcher.Get())
                {
                    foreach (System.Management.ManagementObject wmiPrinter in wmiCollection)
                    {
                        using (wmiPrinter)
                        {
                            printers.Add(new Printer(wmiPrinter.Properties["Name"].Value.ToString()));
                        }
                    }
                }

                return printers;
            }

            public void Descriptor(string aString)
            {
                m_descriptor = aString;
            }

            public string Descriptor()
            {
                return m_descriptor;
            }

            public bool IsAvailableToPrint()
            {
                // Printer-level errors are checked first. The job queue is queried only when the
                // printer itself reports no error bits.
                if (this.IsPrinterInError() == true)
                {
                    return false;
                }

                if (this.IsJobInError() == true)
                {
                    return false;
                }

                return true;
            }

            public bool IsPrinterInError()
            {
                PRINTER_STATUS_INFO status = this.ActiveStatus();
                // Mask of PRINTER_INFO_2 status bits that count as errors; any one set bit marks
                // the printer as in error. When ActiveStatus cannot size its buffer it returns an
                // empty object whose Status is 0, which reads as no error.
                int statusCode = 16521434;
                if ((status.Status & statusCode) == 0)
                {
                    return false;
                }

                return true;
            }

            public bool IsJobInError()
            {
                PRINT_JOB_INFO[] jobs = ActiveJobs();
                // With an empty queue there is no job that can fail, so the result is false.
                if (jobs.Length == 0)
                {
                    return false;
                }

                // Only the first job returned is tested against the status mask.
                if ((jobs[0].Status & 1635) == 0)
                {
                    return false;
                }

                return true;
            }

            public bool IsInstalled()
            {
                IntPtr handle = System.IntPtr.Zero;
                // The return value is ignored. A non-zero handle on its own is taken as proof that
                // the spooler knows this name.
                OpenPrinter(Name(), out handle, System.IntPtr.Zero);
                bool isInstalled = handle != System.IntPtr.Zero;
                if (isInstalled)
                {
                    ClosePrinter(handle);
                }

                return isInstalled;
            }

            public PRINT_JOB_INFO[] ActiveJobs()
            {
                IntPtr hPrinter;
                const int firstJob = 0;
                // At most two jobs are requested, starting with the first in the queue, so the
                // result has zero, one or two entries.
                const int numJobs = 2;
                int pcbNeeded;
                int pcReturned;

                string printerName = Name();
                OpenPrinter(printerName, out hPrinter, System.IntPtr.Zero);

                // First time through.  Get the size of the buffer needed.
                EnumJobs(hPrinter, firstJob, numJobs, 1, System.IntPtr.Zero, 0, out pcbNeeded, out pcReturned);

                // The buffer is sized from pcbNeeded, which the first call set. The finally block
                // frees it and closes the printer handle on every exit, including a throw while
                // marshaling.
                IntPtr pJobStorage = Marshal.AllocHGlobal(pcbNeeded);
                try
                {
                    EnumJobs(hPrinter, firstJob, numJobs, 1, pJobStorage, pcbNeeded, out pcbNeeded, out pcReturned);

                    PRINT_JOB_INFO[] jobs = new PRINT_JOB_INFO[pcReturned];
                    // Records lie back to back, so each one starts cbStride bytes after the
                    // previous one. PtrToStructure copies their strings into managed strings
                    // before the finally block frees the buffer.
                    int cbStride = Marshal.SizeOf(typeof(PRINT_JOB_INFO));
                    long pTmpStorage = pJobStorage.ToInt64();
                    for (int i = 0; i < pcReturned; i++)
                    {
                        jobs[i] = (PRINT_JOB_INFO)Marshal.PtrToStructure(new IntPtr(pTmpStorage), typeof(PRINT_JOB_INFO));
                        pTmpStorage += cbStride;
                    }

                    return jobs;
                }
                finally
                {
                    Marshal.FreeHGlobal(pJobStorage);
                    ClosePrinter(hPrinter);
                }
            }

            public PRINTER_STATUS_INFO ActiveStatus()
            {
                const int PRINTER_INFO_LEVEL = 2;

                IntPtr hPrinter;
                int pcbNeeded;

                string printerName = Name();
                OpenPrinter(printerName, out hPrinter, System.IntPtr.Zero);

                // First time through.  Get the size of the buffer needed.
                GetPrinter(hPrinter, PRINTER_INFO_LEVEL, System.IntPtr.Zero, 0, out pcbNeeded);
                // A zero size means the first call could not report one. An empty object is
                // returned, so callers see Status 0.
                if (pcbNeeded == 0)
                {
                    return new PRINTER_STATUS_INFO(); 
                }
               
                IntPtr pAddr = Marshal.AllocHGlobal(pcbNeeded);
                try
                {
                    int pcbBytes;
                    GetPrinter(hPrinter, PRINTER_INFO_LEVEL, pAddr, pcbNeeded, out pcbBytes);

                    PRINTER_STATUS_INFO status = new PRINTER_STATUS_INFO();
                    // Fills the existing instance in place, which is why PRINTER_STATUS_INFO is a
                    // class.
                    Marshal.PtrToStructure(pAddr, status);
                    return status;
                }
                finally
                {
                    Marshal.FreeHGlobal(pAddr);
                    ClosePrinter(hPrinter);
                }
            }
    }
}
