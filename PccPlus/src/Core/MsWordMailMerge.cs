/*
 * Drives Word through COM to merge a template with the data in a MergeDataList and print the
 * result. SetUp starts a hidden Word with alerts off, maps its version string to one of three
 * supported versions, writes a file with a header row and a value row, and opens the template.
 * Merge opens that file as the data source and executes the merge, Print sends the active document
 * to the given printer, and TearDown closes the document, quits Word and may delete the data
 * files. The calls must run in that order, since each one uses the word, doc, wordVersion and
 * DataFilePath state left by the one before.
 */
using System;
using System.IO;
using Word = Microsoft.Office.Interop.Word;
using System.Reflection;
using PccPlus.Service;
using log4net;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for WordMailMerge.
	/// </summary>
	public class MsWordMailMerge : PccPlusMailMerge
	{
		private static readonly ILog                log = LogManager.GetLogger("Core");
		private string	_headerFilePath;
		private string	_dataFilePath;
		public string HeaderFilePath
		{
			get { return _headerFilePath;}
			set { _headerFilePath = value;}
		}

		public string DataFilePath
		{
			get { return _dataFilePath;}
			set { _dataFilePath = value;}
		}

		protected string templateFilePath;
		protected Word.Application word;
		protected Word.Document doc;

		public const int Word2000 = 1;
		public const int Word2002 = 2;
		public const int Word2003 = 3;
		/// <summary>
		/// Holds one of the three version constants once SetUp succeeds; the switches in SetUp,
		/// Merge and Print do nothing for any other value.
		/// </summary>
		protected int    wordVersion;
		
		//Some COM helper objects
		protected object nil       = System.Reflection.Missing.Value;
		/// <summary>
		/// The boxed true and false values, together with nil, let the ref object parameters of the
		/// COM methods be passed. Passing nil leaves that parameter at Word's default.
		/// </summary>
		protected object refTrue   = true;
		protected object refFalse  = false;
		public MsWordMailMerge():base()
		{}

		public override bool SetUp(PccPlusTemplate aTemplate)
		{
			Template(aTemplate);

			log.Debug("Open MS Word");
			word       = new Word.ApplicationClass();
                
			word.Visible              = false;
			word.DisplayAlerts        = Word.WdAlertLevel.wdAlertsNone;
			log.Debug("Found MS Word version " + word.Version);
			// Version strings starting with 9, 10 or 11 map to the three constants. Any other
			// version throws before the data file is written, with word already set so TearDown
			// can still quit it.
			if (word.Version.StartsWith("9"))
			{
				wordVersion = Word2000;
			}
			else if (word.Version.StartsWith("10"))
			{
				wordVersion = Word2002;
			}
			else if (word.Version.StartsWith("11"))
			{
				wordVersion = Word2003;
			}
			else
			{
				log.Debug("Unable to Open MS Word");
				throw new Exception("Problem");
			}
			
			// Any failure while writing the data file is rethrown as PccPlusPrintServiceException
			// with code -1, keeping only the message.
			try
			{
                switch (wordVersion)
				{
					case Word2000:
					case Word2002:
					case Word2003:
						log.Debug("Writing merge data");
						DataFilePath   = MergeData().WriteDataWithHeaderFile(aTemplate);
						log.Debug("Wrote merge data to:  " + DataFilePath);
						break;
					default:
						log.Debug("Unsupport Word Version, unabhle to write merge files");
						break;
				}
            }
			catch(Exception ex)
			{
				throw new PccPlusPrintServiceException(ex.Message, -1);
			}

			object aDoc = Template().TemplatePath();

			switch (wordVersion)
			{
				case Word2000:
					log.Debug("Translating input data to doc format form Word2000");
					// For Word 2000 the text data file is opened and saved as a .doc. The text
					// file is then deleted and DataFilePath points at the .doc, e.g. headdata.txt
					// becomes headdata.txt.doc, which is the path Merge opens.
					object sourceFile = DataFilePath;
					object filePath = DataFilePath + ".doc";
					object fileFormat = Word.WdSaveFormat.wdFormatDocument;
					Word.Document tempDoc = word.Documents.Open2000(
						ref sourceFile , //FileName 
						ref nil ,		//ConfirmConversions 
						ref nil ,		//ReadOnly 
						ref nil,       //AddToRecentFiles 
						ref nil,       //PasswordDocument 
						ref nil,       //PasswordTemplate 
						ref nil,       //Revert 
						ref nil,       //WritePasswordDocument 
						ref nil,       //WritePasswordTemplate 
						ref nil,       //Format 
						ref nil,       //Encoding 
						ref nil);     //Visible 

						tempDoc.SaveAs2000(
							ref filePath ,   //FileName
							ref fileFormat , //FileFormat
							ref nil ,  //LockComments
							ref nil, //Password
							ref nil, //AddToRecentFiles
							ref nil, //WritePassword
							ref nil, //ReadOnlyRecommended
							ref nil, //EmbedTrueTypeFonts
							ref nil, //SaveNativePictureFormat
							ref nil, //SaveFormsData
							ref nil); //SaveAsAOCELetter
						
						// Closes the temporary document without saving changes; SaveAs2000 above
						// has already written the .doc.
						tempDoc.Close(ref refFalse,ref nil, ref nil);
						if (File.Exists(DataFilePath))
						{
							File.Delete(DataFilePath);
						}
						DataFilePath = DataFilePath + ".doc";

					log.Debug("Translated input data to doc format form Word2000");

					aDoc = Template().TemplatePath();
					log.Debug("Opening Word2000 " + aDoc);
					doc = word.Documents.Open2000(
						ref aDoc ,   //FileName 
						ref nil ,		//ConfirmConversions 
						ref nil ,		//ReadOnly 
						ref nil,       //AddToRecentFiles 
						ref nil,       //PasswordDocument 
						ref nil,       //PasswordTemplate 
						ref nil,       //Revert 
						ref nil,       //WritePasswordDocument 
						ref nil,       //WritePasswordTemplate 
						ref nil,       //Format 
						ref nil,       //Encoding 
						ref nil);     //Visible 
					break;
				case Word2002:
				case Word2003:
					log.Debug("Opening Word2002/2003 " + aDoc);
					// Revert true makes Word reload the template from disk if it is already open,
					// and Visible false keeps the document hidden.
					doc = word.Documents.Open(
						ref aDoc ,   //FileName 
						ref nil ,		//ConfirmConversions 
						ref nil ,		//ReadOnly 
						ref nil,       //AddToRecentFiles 
						ref nil,       //PasswordDocument 
						ref nil,       //PasswordTemplate 
						ref refTrue,   //Revert 
						ref nil,       //WritePasswordDocument 
						ref nil,       //WritePasswordTemplate 
						ref nil,       //Format 
					    ref nil,       //Encoding 
						ref refFalse,  //Visible
						ref nil,       //OpenAndRepair
						ref nil,       //DocumentDirection
						ref nil,       //NoEncodingDialog
						ref nil);      //XMLTransform
					break;
			}
			
			// Activating makes the template the ActiveDocument that Merge and Print act on. Link
			// updating is switched on for both opening and printing.
			doc.Activate();   
			word.Options.UpdateLinksAtOpen = true;
			word.Options.UpdateLinksAtPrint =  true;
			log.Debug("Activated document");             

			return true;
		}

		public override bool Merge()
		{
			
			templateFilePath = Template().TemplatePath();
			log.Debug("Merging data");
			// Code -8 reports a template that is missing at merge time, which is checked before
			// any merge call.
			if (!File.Exists(templateFilePath))
				throw new PccPlusPrintServiceException("Can't find::" + templateFilePath, -8);
	

			object format, confirmConversions, readOnly, linkToSource, addToRecentFiles, passwordDoc;
			object passwordTemplate, revert, writePwDoc, writePwTemplate;
			object connection, sqlStatement, sqlStatement1, openExclusive, mergeSubtype;
			switch (wordVersion)
			{
				case Word2000:
					format = Word.WdOpenFormat.wdOpenFormatText;
					confirmConversions = refFalse;
					readOnly = refTrue;
					linkToSource = refFalse;
					addToRecentFiles = refFalse;
					passwordDoc = nil;
					passwordTemplate = nil;
					revert = refFalse;
					writePwDoc = nil;
					writePwTemplate = nil; 
					connection = nil;
					sqlStatement = nil;
					sqlStatement1 = nil;
					openExclusive = nil;
					mergeSubtype = Word.WdMergeSubType.wdMergeSubTypeOther;

					log.Debug("Merging data with MS Word 2000:  " + DataFilePath);
					word.ActiveDocument.MailMerge.OpenDataSource2000(
						DataFilePath,      //Name 
						ref format,       //Format 
						ref confirmConversions, //ConfirmConversions
						ref readOnly,     //ReadOnly 
						ref linkToSource, //LinkToSource 
						ref addToRecentFiles,  //AddToRecentFiles 
						ref passwordDoc,       //PasswordDocument 
						ref passwordTemplate,  //PasswordTemplate 
						ref revert,       //Revert 
						ref writePwDoc,   //WritePasswordDocument 
						ref writePwTemplate,   //WritePasswordTemplate 
						ref connection,   //Connection 
						ref sqlStatement, //SQLStatement 
						ref sqlStatement1);    //SQLStatement1 
                    
					word.ActiveDocument.MailMerge.Execute(ref nil);
					log.Debug("Merging MS Word 2000 executed");
					break;
				case Word2002:
				case Word2003:
					// These are the same settings as the Word 2000 path: the data file is opened
					// read only as text, with no conversion prompt and no recent-file entry.
					format = Word.WdOpenFormat.wdOpenFormatText;
					confirmConversions = refFalse;
					readOnly = refTrue;
					linkToSource = refFalse;
					addToRecentFiles = refFalse;
					passwordDoc = nil;
					passwordTemplate = nil;
					revert = refFalse;
					writePwDoc = nil;
					writePwTemplate = nil; 
					connection = nil;
					sqlStatement = nil;
					sqlStatement1 = nil;
					openExclusive = nil;
					mergeSubtype = Word.WdMergeSubType.wdMergeSubTypeOther;

					log.Debug("Merging data with MS Word 2002/2003:  " + DataFilePath);
					try
					{
						// The subtype and exclusive arguments exist only in this newer signature,
						// which is why Word 2000 uses OpenDataSource2000.
						word.ActiveDocument.MailMerge.OpenDataSource(
							DataFilePath      ,       //Name 
							ref format,       //Format 
							ref confirmConversions, //ConfirmConversions
							ref readOnly,     //ReadOnly 
							ref linkToSource, //LinkToSource 
							ref addToRecentFiles,  //AddToRecentFiles 
							ref passwordDoc,       //PasswordDocument 
							ref passwordTemplate,  //PasswordTemplate 
							ref revert,       //Revert 
							ref writePwDoc,   //WritePasswordDocument 
							ref writePwTemplate,   //WritePasswordTemplate 
							ref connection,   //Connection 
							ref sqlStatement, //SQLStatement 
							ref sqlStatement1,     //SQLStatement1
							ref openExclusive,     //OpenExclusive
							ref mergeSubtype);     //SubType
					}
					catch (Exception ex)
				    {
						// If opening the data source fails, a copy of the data file is kept under
						// its name followed by the current tick count. The original exception is
						// then rethrown, or, if the copy itself fails, a new exception that wraps
						// the copy failure.
						try
						{
							File.Copy(DataFilePath,DataFilePath + DateTime.Now.Ticks);
						}
						catch (Exception ex2)
						{
							throw new Exception("Unable to copy debug head date", ex2);
						}
						throw ex;
					}

					// Print acts on whatever document is active after this call.
					word.ActiveDocument.MailMerge.Execute(ref nil);
					log.Debug("Merging MS Word 2002/2003 executed");
					break;
			}
			return true;
		}

		public override void Print(Printer aPrinter)
		{
			// The printer is set before printing so the job goes to aPrinter's descriptor.
			// Background false makes Word print in the foreground rather than in the background.
			word.ActivePrinter  = aPrinter.Descriptor();
            
			switch (wordVersion)
			{
				case Word2000:
					log.Debug("Printing MS Word 2000");
					word.ActiveDocument.PrintOut2000( 
						ref refFalse,  //Background  
						ref nil,	   //Append 
						ref nil,       //Range
                        ref nil,	   //OutputFileName 
						ref nil,       //From
						ref nil,       //To
						ref nil,	   //Item
						ref nil,       //Copies
						ref nil,       //Pages 
						ref nil,       //PageType
						ref nil,	   //PrintToFile 
						ref nil,       //Collate
						ref nil,	   //ActivePrinterMacGX 
						ref nil,       //ManualDuplexPrint
                        ref nil,	   //PrintZoomColumn
						ref nil,       //PrintZoomRow
						ref nil,	   //PrintZoomPaperWidth
						ref nil);	   //PrintZoomPaperHeight
					log.Debug("Printed MS Word 2000");
					break;
				case Word2002:
				case Word2003:
					log.Debug("Printing MS Word 2002/2003");
					word.ActiveDocument.PrintOut(
						ref refFalse,  //Background
						ref nil,       //Append
						ref nil,       //Range
						ref nil,	   //OutputFileName
						ref nil,       //From
						ref nil,       //To
						ref nil,       //Item
						ref nil,       //Copies
						ref nil,       //Pages
						ref nil,       //PageType
						ref nil,       //PrintToFile
						ref nil,       //Collate
						ref nil,       //ActivePrinterMacGX
						ref nil,       //ManualDuplexPrint
						ref nil,       //PrintZoomColumn
						ref nil,	   //PrintZoomRow
						ref nil,       //PrintZoomPaperWidth
						ref nil);      //PrintZoomPaperHeight
					log.Debug("Printed MS Word 2002/2003");
					break;
			}

		}

		public override bool TearDown()
		{
			// An earlier step failed before SetUp started Word: there is nothing to close.
			if (word == null)
			{
				return true;
			}
			log.Debug("Closing MS Word document");
			
			//Close word doc, when SetUp got as far as opening the template
			if (doc != null)
			{
				// Closes the active document without saving; doc being set shows that SetUp got as
				// far as opening the template.
				word.ActiveDocument.Close(ref refFalse,ref nil, ref nil);
			}

			log.Debug("Quiting MS Word");
			//Close word application
			word.Quit(ref refFalse, ref nil, ref nil);

			// Failures while deleting files are only logged, so TearDown still returns true.
			try
			{
				if (!Template().Installation().IsDebugMode())
				{
					// Files are deleted only when the installation is not in debug mode, and only
					// after a short pause once Word has been told to quit.
					System.Threading.Thread.Sleep(250);
					if (File.Exists(HeaderFilePath))
					{
						File.Delete(HeaderFilePath);
					}
					if (File.Exists(DataFilePath))
					{
						File.Delete(DataFilePath);
					}
				}
			}
			catch(Exception ex)
			{
				log.Debug("Trying to clean up", ex);
			}

			return true;
		}
	}
}
