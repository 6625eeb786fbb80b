/*
 * Handles a form print. It reads a block of caret-delimited request data of a set length from the
 * connection and parses out the header file, template name, plug-in names and printer group field.
 * It then drives a mail merge through the installation. The plug-in is called around each stage in
 * order: FormSetup, MergeSetup and MergeTearDown, PrintSetup, an optional print followed by
 * PrintTearDown, and finally FormTearDown. Process returns 0 on success and -7 when data is
 * missing. COM errors become code -12 and other errors become -9. WriteHeaderFile and
 * WriteDataFile create files for each job under the template's resource path.
 */
using System;
using System.Text;
using System.IO;
using Microsoft.Office.Interop.Word;
using PccPlus.Core;
using System.Management;

namespace PccPlus.Service
{
    public class FormPrintRequest : ServiceRequest
    {
        protected bool m_doSaveAsHtml = false;

        /// <summary>
        /// The length passed to ReadRequest. -1 marks a length that could not be parsed, and any
        /// value of 0 or less makes Process return -7.
        /// </summary>
        protected int m_mergeDataLength;
        protected string m_templateFileName;
        protected PccPlusTemplate m_template;
        protected PccPlus.Core.MergeDataList m_mergeDataList;
        protected string m_headerFile;
        protected string m_templateFile;
        protected string m_documentFile;
        protected string m_dataFile;

        protected string patientNumber;
        protected string[] visitInfo;
        protected string printerGroupName;
        protected string[] printerGroupInfo;
        protected string visitId;

        protected String[] requestPeices = null;
        protected string[] plugInNames = null;
        protected string[] _mergeData = null;
        protected string templateName;
        

        public FormPrintRequest(PccPlus.Core.PccPlusInstallation anInstallation)
            : base(anInstallation)
        {
        }

        public FormPrintRequest(PccPlus.Core.PccPlusInstallation anInstallation, string lenghtOfData)
            : base(anInstallation)
        {
            try
            {
                // A non-numeric or empty argument lands in the catch and leaves -1, so Process
                // rejects the request before reading anything.
                m_mergeDataLength = Int32.Parse(lenghtOfData);

            }
            catch (Exception)
            {
                m_mergeDataLength = -1;
            }

        }

        public override int Process(PccPlusConnection aConnection)
        {
            PccPlusMailMerge merge = null;
            try
            {
                if (m_mergeDataLength <= 0)
                {
                    return -7;
                }

                string data = aConnection.ReadRequest(m_mergeDataLength);

                if (data.Length == 0)
                {
                    return -7;
                }

                // Fills m_headerFile, templateName, plugInNames and the printer group fields used
                // by the calls below.
                ParseRequest(data);

                PccPlusTemplate template = Installation().CreateTemplate(templateName); //get template name

                // The plug-in comes from the names in the request, not from the template's own
                // plug-in list.
                PccTemplatePlugIn tPlugIn = Installation().CreatePlugIn(plugInNames);

                //setup batch of files to print
                tPlugIn.FormSetup(template);
                // The merge is created from the template's file name, such as
                // "Intake_template.doc", and receives m_mergeDataList before any plug-in merge
                // hook runs.
                merge = Installation().CreateMailMerge(template.TemplateFileName());
                merge.MergeData(m_mergeDataList);



                //merge the job using the mailmerge setup (Word) object
                tPlugIn.MergeSetup(merge);
                // The plug-in's MergeSetup runs before the merge sets up the template, and
                // MergeTearDown runs after Merge, so the plug-in hooks wrap the whole merge.
                merge.SetUp(template);
                merge.Merge();
                tPlugIn.MergeTearDown(merge);


                tPlugIn.PrintSetup();

                // When the plug-in declines printing, neither Print nor PrintTearDown runs, though
                // PrintSetup already has.
                if (tPlugIn.RequiresPrint() == true)
                {
                    merge.Print((Printer)null);
                    tPlugIn.PrintTearDown();
                }

                tPlugIn.FormTearDown();

                return 0;
            }
            catch (System.Runtime.InteropServices.COMException e)
            {
                
                // COM interop errors are reported as -12. This clause must come before the general
                // one, which would otherwise catch them.
                throw new PccPlusPrintServiceException(e.Message, -12);
            }
            catch (Exception e)
            {
                
                throw new PccPlusPrintServiceException(e.Message, -9);
            }
            finally
            {
                // The merge quits Word (or Publisher) whether the merge and print succeeded or not.
                if (merge != null)
                {
                    merge.TearDown();
                }
            }
        }

        protected virtual void MergeData(string[] someData)
        {
            this._mergeData = someData;
        }

        protected virtual string[] MergeData()
        {
            return this._mergeData;
        }

        protected virtual string WriteHeaderFile(PccPlusTemplate aTemplate)
        {
            // Each name is made distinct by the FILETIME tick count, for example
            // <resource>\Intake.job.head.<ticks>.txt. Copy overwrites any existing file with that
            // name.
            string jobHeaderFileName = aTemplate.ResourcePath() + "\\" + aTemplate.Name() + ".job.head." + System.DateTime.Now.ToFileTime() + ".txt";
            File.Copy(aTemplate.HeaderPath(), jobHeaderFileName, true);

            return jobHeaderFileName;
        }

        protected virtual string WriteDataFile(PccPlusTemplate aTemplate)
        {
            String jobDataFileName = aTemplate.ResourcePath() + "\\" + aTemplate.Name() + ".job.data." + System.DateTime.Now.ToFileTime() + ".txt";
            StreamWriter dataFileWriter = new StreamWriter(jobDataFileName);

            bool firstDataItem = true;

            // Writes every merge field on one line separated by carets, then a second line with
            // one fewer carets. For pieces [a,b,c] the file holds "a^b^c" and "^^".
            foreach (string str in MergeData())
            {
                if (firstDataItem)
                {
                    firstDataItem = false;
                }
                else
                {
                    dataFileWriter.Write("^");
                }
                dataFileWriter.Write(str);
            }
            dataFileWriter.WriteLine("");

            // Both the capacity and the repeat count are Length - 1, which matches the number of
            // separators on the first line.
            StringBuilder header = new StringBuilder(MergeData().Length - 1);
            header.Append('^', MergeData().Length - 1);


            dataFileWriter.WriteLine(header.ToString());

            dataFileWriter.Close();


            return jobDataFileName;
        }

        protected virtual bool ParseRequest(String aString)
        {
            requestPeices = RpmsString.CarrotPeices(aString);

            if (requestPeices.Length < 4)
            {
                return false;
            }

            this.m_headerFile = requestPeices[0];
            templateName = requestPeices[1];

            // The third piece lists plug-in names separated by percent signs, such as "P1%P2".
            plugInNames = RpmsString.PercentPeices(requestPeices[2]);

            printerGroupInfo = RpmsString.PercentPeices(requestPeices[3]);
            // The fourth piece is split twice: by percent signs into printerGroupInfo and by
            // semicolons into visitInfo.
            visitInfo = RpmsString.SemiColonPeices(requestPeices[3]);

            // Every piece becomes the merge data that WriteDataFile writes, including the header,
            // template and plug-in fields.
            this.MergeData(requestPeices);

            return true;
        }
    }
}
