/*
 * Runs one form print request over a client connection. If the installation sets the clean-Word
 * flag, it first kills running Word processes. It then reads the merge data and parses it into a
 * merge data list and a template, and picks plug-ins from that data. Plug-in hooks are interleaved
 * with the mail merge setup, merge and print steps in a fixed order. Failures are rethrown as
 * PccPlusPrintServiceException with numeric codes, and a created mail merge is torn down in the
 * finally block.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;

using log4net;
using PccPlus.Core;

namespace PccPlus.Service {
	public class FormPrintRequestV25 : FormPrintRequest {
		private static readonly ILog log = LogManager.GetLogger("WorkflowSteps");

		public FormPrintRequestV25(PccPlusInstallation anInstallation, string lenghtOfData)
											: base(anInstallation, lenghtOfData) {
		}

		public override int Process(PccPlusConnection aConnection) {
			log.Debug("Process FormPrintRequestV25");
			PccTemplatePlugIn plugIn = null;
			PccPlusMailMerge mailMerge = null;
			#region KillWord
			// Every process named WINWORD is killed, whoever started it. Failures are only logged,
			// so the request still goes on.
			if (Installation().m_cleanMsWord) {
				try {
					log.Debug("Begin WINWORD.EXE Kill");
					var c = 0;
					Process[] oProc = System.Diagnostics.Process.GetProcessesByName("WINWORD");
					foreach (Process p in oProc) {
						p.Kill();
						c++;
					}
					log.Debug("End WINWORD.EXE Kill, " + c + " WINWORD.EXE processes killed");
				}
				catch (Exception e) {
					log.Debug("Unabled to complete WINWORD.EXE", e);
				}
			}
			#endregion
			// A zero or negative length returns -7 without reading from the connection.
			if (m_mergeDataLength <= 0) {
				return -7;
			}
			try {
				var data = aConnection.ReadRequest(m_mergeDataLength);
				// ReadRequest returns an empty string when the received length differs from the
				// expected length, or when reading throws. It has already written -6 or -1 to the
				// client in those cases, so this just returns -7.
				if (data.Length == 0) {
					return -7;
				}
				ParseRequest(data);
				// Plug-in names are reset for each request, so "pedb" is used only when this
				// request's b1 value is non-blank.
				plugInNames = new string[0];
				AddPedbPlugSpecificationInIfRequired();
				log.Debug("Creating Plugins");
				plugIn = Installation().CreatePlugIn(plugInNames);
				log.Debug("Creating IlcFormsObjectDataFile");
				CopyMergeDataToIlcFormsObjectDataFile();
				log.Debug("Processor FormSetup");
				// The template must be set up by the plug-in before the mail merge is created from
				// its file name. Merge data must be loaded before MergeSetup, SetUp and Merge run.
				plugIn.FormSetup(m_template);
				log.Debug("Creating MailMerge");
				mailMerge = Installation().CreateMailMerge(m_template.TemplateFileName());
				mailMerge.MergeData(m_mergeDataList);
				log.Debug("Processor MergeSetup");
				plugIn.MergeSetup(mailMerge);
				log.Debug("MailMerge Setup");
				mailMerge.SetUp(m_template);
				log.Debug("MailMerge Merge");
				mailMerge.Merge();
				log.Debug("Processor PrintSetup");
				plugIn.PrintSetup();
				// PrintTearDown runs only when a print happened. MergeTearDown and FormTearDown
				// run on every successful path.
				if (plugIn.RequiresPrint()) {
					var requiredConditions = new System.Collections.ArrayList();
					log.Debug("Finding Printer");
					var printer = Installation().FindServicingPrinter(printerGroupName,
						patientNumber, requiredConditions);
					log.Debug("MailMerge Print");
					mailMerge.Print(printer);
					var job = new PrintJob(printer, patientNumber);
					log.Debug("Competing Job");
					Installation().JobComplete(job);
					log.Debug("Processor PrintTearDown");
					plugIn.PrintTearDown();
				}
				log.Debug("Processor MergeTearDown");
				plugIn.MergeTearDown(mailMerge);
				log.Debug("Processor FormTearDown");
				plugIn.FormTearDown();
				return 0;
			}
			catch (System.Runtime.InteropServices.COMException e) {
				log.Debug("Failed to process due to COM problem.", e);
				throw new PccPlusPrintServiceException(e.Message,
					-12);
			}
			catch (PccPlusPrintServiceException e) {
				throw new PccPlusPrintServiceException(e.Message, e.ErrorCode());
			}
			catch (ReflectionTypeLoadException e) {
				var sb = new StringBuilder();
				sb.Append(e);
				sb.Append("\n\n");
				for (var i = 0; i < e.LoaderExceptions.Length; ++i) {
					sb.Append(e.LoaderExceptions[i]);
					sb.Append("\n\n");
				}
				log.Debug("Failed to load assembly :" + sb);
				throw new PccPlusPrintServiceException(e.Message,
					-1);
			}
			catch (Exception e) {
				var sb = new StringBuilder();
				sb.Append(e);
				sb.Append("\n\n");
				Exception currentEx;
				currentEx = e.InnerException;
				while (currentEx != null) {
					sb.Append(currentEx);
					sb.Append("\n\n");
					currentEx = currentEx.InnerException;
				}
				log.Debug("Failed to process:" + sb);
				throw new PccPlusPrintServiceException(e.Message,
					-1);
			}
			finally {
				if (mailMerge != null)
					mailMerge.TearDown();
			}
		}

		private void AddPedbPlugSpecificationInIfRequired() {
			var pedData = m_mergeDataList.GetCaseInsensitive("b1");
			if (pedData.Trim().Length > 0)
				plugInNames = new[] { "pedb" };
		}
		private void CopyMergeDataToIlcFormsObjectDataFile() {
			// Overwrites the fixed file in the resource path with the b1 and u90 values under
			// entries 509 and 1255.
			var writer = new System.IO.StreamWriter(
				Installation().ResourcePath() + @"\ILCFormsObjectData.txt");
			var data = new MergeDataList();
			data.Put(509, "Ped Data", m_mergeDataList.GetCaseInsensitive("b1"));
			data.Put(1255, "OCX Data", m_mergeDataList.GetCaseInsensitive("u90"));
			data.WriteValues(writer);
			writer.Close();
		}

		protected override bool ParseRequest(String aString) {
			// The single character with code 30 separates key from value in version 2.4 requests.
			// Its absence selects the older caret format.
			var chars = Encoding.ASCII.GetChars(new byte[] { 30 });
			if (aString.IndexOfAny(chars) == -1) {
				var messageParts = aString.Split('\n');
				// In the older format, the first line's caret pieces start with a header name and
				// a template file. If there are fewer than two pieces, the method returns false
				// before the merge data list is replaced.
				requestPeices = RpmsString.CarrotPeices(messageParts[0].Trim());
				if (requestPeices.Length < 2)
					return false;
				m_mergeDataList = new MergeDataList();
				var headerName = requestPeices[0];
				var templateFile = requestPeices[1];
				m_template = Installation().CreateTemplate(templateFile);
				m_template.HeaderName(headerName);
				var reader = new System.IO.StreamReader(m_template.HeaderPath());
				var header = reader.ReadLine();
				reader.Close();
				// The header file's first line supplies the keys, which AddAll pairs with the
				// request pieces.
				var values = RpmsString.CarrotPeices(header);
				m_mergeDataList = new MergeDataList();
				m_mergeDataList.AddAll(values, requestPeices);
			}
			else { //Request version 2.4
				m_mergeDataList = new MergeDataList();
				// Each caret piece must split into exactly two parts. For example,
				// "template<sep>form1" adds key template = form1, and a piece with no separator
				// throws -7.
				var convertedString = aString.Replace("\r\n", "");
				var eachAssignment = RpmsString.CarrotPeices(convertedString);
				foreach (var assignment in eachAssignment) {
					var keyValue = assignment.Split(chars);
					if (keyValue.Length != 2) {
						throw new PccPlusPrintServiceException(
						"Two many keyValue peices",
						-7);
					}
					m_mergeDataList.Add(keyValue[0].Trim(), keyValue[1].Trim());
				}
			}
			// The last percent piece of group is the printer group name, so "a%b" gives "b". The
			// first semicolon piece of printer is the patient number, so "123;4" gives "123". The
			// template is rebuilt from the template key in both formats.
			printerGroupInfo = RpmsString.PercentPeices(
				m_mergeDataList.GetCaseInsensitive("group"));
			visitInfo = RpmsString.SemiColonPeices(
				m_mergeDataList.GetCaseInsensitive("printer"));
			m_template = Installation().CreateTemplate(
				m_mergeDataList.GetCaseInsensitive("template"));
			patientNumber = visitInfo[0];
			printerGroupName = printerGroupInfo[printerGroupInfo.Length - 1];
			return true;
		}
		protected override string WriteHeaderFile(PccPlusTemplate aTemplate) {
			// The current file time in the name gives each job its own header file. It lists the
			// merge keys.
			var fileAndPath = aTemplate.ResourcePath()
				+ "\\" + aTemplate.Name()
				+ ".job.head."
				+ System.DateTime.Now.ToFileTime()
				+ ".txt";
			var writer = new System.IO.StreamWriter(fileAndPath);
			m_mergeDataList.WriteKeys(writer);
			writer.Close();
			return fileAndPath;
		}
		protected override string WriteDataFile(PccPlusTemplate aTemplate) {
			// This is the matching data file, with values written in the merge data list's order.
			var fileAndPath = aTemplate.ResourcePath()
				+ "\\" + aTemplate.Name()
				+ ".job.data."
				+ System.DateTime.Now.ToFileTime()
				+ ".txt";
			var writer = new System.IO.StreamWriter(fileAndPath);
			m_mergeDataList.WriteValues(writer);
			writer.Close();
			return fileAndPath;
		}
	}
}
