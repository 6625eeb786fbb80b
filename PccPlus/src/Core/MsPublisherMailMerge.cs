using System;
using Publisher = Microsoft.Office.Interop.Publisher;
using PccPlus.Service;
using log4net;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for MsPublisherMailMerge.
	/// </summary>
	public class MsPublisherMailMerge : PccPlusMailMerge
	{
		private static readonly ILog log = LogManager.GetLogger("Core");
		private string _dataFilePath;
		public string DataFilePath
		{
			get { return _dataFilePath;}
			set { _dataFilePath = value;}
		}

		protected Publisher.Application publisher;
		protected Publisher.Document doc;
		protected Publisher.Document mergedDoc;

		/// <summary>
		/// Merges and prints .pub templates through Publisher, as MsWordMailMerge does for Word.
		/// </summary>
		public MsPublisherMailMerge()
		{}

		/// <summary>
		/// Starts a hidden Publisher, writes the merge data file and opens the template. Template
		/// and MergeData must be set first.
		/// </summary>
		public override bool SetUp(PccPlusTemplate aTemplate)
		{
			Template(aTemplate);

			log.Debug("Open MS Publisher");
			publisher = new Publisher.ApplicationClass();
			publisher.ActiveWindow.Visible = false;
			try
			{
				log.Debug("Writing merge data");
				// The key row and then the value row, so Publisher takes the field names from the
				// first line.
				DataFilePath = MergeData().WriteDataWithHeaderFile(aTemplate);
				log.Debug("Wrote merge data to:  " + DataFilePath);
			}
			catch(Exception ex)
			{
				throw new PccPlusPrintServiceException(ex.Message, -1);
			}

			log.Debug("Opening " + Template().TemplatePath());
			doc = publisher.Open(Template().TemplatePath());
			return true;
		}

		/// <summary>
		/// Needs SetUp to have run. The merge goes to a new publication, which Print sends out.
		/// </summary>
		public override bool Merge()
		{
			log.Debug("Merging data with MS Publisher:  " + DataFilePath);
			doc.MailMerge.OpenDataSource(DataFilePath);
			mergedDoc = doc.MailMerge.Execute(false);
			log.Debug("Merging MS Publisher executed");
			return true;
		}

		public override void Print(Printer aPrinter)
		{
			publisher.ActivePrinter = aPrinter.Descriptor();
			log.Debug("Printing MS Publisher");
			mergedDoc.PrintOut();
			log.Debug("Printed MS Publisher");
		}

		/// <summary>
		/// Closes the publications and quits Publisher, without saving.
		/// </summary>
		public override bool TearDown()
		{
			if (publisher == null)
			{
				return true;
			}
			log.Debug("Closing MS Publisher documents");
			if (mergedDoc != null)
			{
				mergedDoc.Close();
			}
			if (doc != null)
			{
				doc.Close();
			}
			log.Debug("Quiting MS Publisher");
			publisher.Quit();
			return true;
		}
	}
}
