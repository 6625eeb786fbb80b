/*
 * Holds the service's settings and printer groups, saves and loads them as XML, and acts as the
 * factory for sessions, socket servers, templates, plug-ins, mail merges and service requests. The
 * public m_ fields are serialized as attributes or as the PrintGroups array, while the storage
 * path, application path and sticky-printer table exist only at run time. ApplicationPath must be
 * set before any method that builds a path, since the resource, data and template paths all start
 * from it. Completed jobs are remembered by reference string so FindServicingPrinter can send a
 * repeat job to the same printer, and old entries are pruned once the table grows to the ceiling.
 */
using System;
using System.Collections;
using System.IO;
using System.Xml.Serialization;
using System.Diagnostics;
using PccPlus.Service;
using log4net;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for PccPlusInstallation.
	/// </summary>
    [XmlRoot("PccPlusService", Namespace = "", IsNullable = false)]
	public class PccPlusInstallation
	{
	    [XmlArray("PrintGroups"), XmlArrayItem("PrinterGroup", typeof (PrinterGroup))]
	    public ArrayList m_printerGroups = new ArrayList();

	    /// <summary>
	    /// The number of sticky-job entries at which JobComplete starts pruning jobs older than
	    /// m_stickyJobVacuumAgeInHours.
	    /// </summary>
	    [XmlAttribute("StickyJobVacuumCeiling")] public int m_stickyJobVacuumCeiling = 2000;

	    [XmlAttribute("StickyJobVacuumAgeInHours")] public int m_stickyJobVacuumAgeInHours = 4;

	    [XmlAttribute("AutoStart")] public bool m_autoStart = false;

	    [XmlAttribute("VerboseLogging")] public bool m_verboseLogging = false;

	    [XmlAttribute("CleanMsWord")] public bool m_cleanMsWord = true;

	    [XmlAttribute("SaveToDirectory")] public string m_saveToDirectory = @"c:\";

	    [XmlAttribute("ServicePort")] public int m_servicePort = 5143;

	    [XmlIgnore] private string m_storagePath = "";

        private static readonly ILog log = log4net.LogManager.GetLogger("Core");
    
	    [XmlIgnore] private string m_applicationPath;

        /// <summary>
        /// Maps a job's reference string to the last completed PrintJob with that string.
        /// </summary>
        [XmlIgnore] private Hashtable _stickyPrinters = new Hashtable();

	    private void StoragePath(string aString)
		{
			m_storagePath = aString;
		}

		public bool SaveToDocument(string anXmlFile)
		{
			log.Debug("Saving settings to" + anXmlFile);
			StoragePath(anXmlFile);
			return this.SaveToDocument();
		}

		public ILog Log()
		{
			return log;
		}

		/// <summary>
		/// Writes to the path last given to SaveToDocument(string) or LoadFromDocument. Failures
		/// are logged and return false, and the writer is closed in all cases.
		/// </summary>
		public bool SaveToDocument()
		{
			 TextWriter writer = null;
			try
			{
			  XmlSerializer serializer = new XmlSerializer(typeof(PccPlusInstallation)); 
               writer = new StreamWriter(m_storagePath); 
			  serializer.Serialize(writer, this); 
				log.Debug("Saved settings to" + m_storagePath);
			  return true;
			}
			catch (Exception ex)
			{
				log.Debug("Unable to save settings to" + m_storagePath, ex);
				return false;
			}
			finally
            {
                if (writer != null)
                {
                    writer.Close();
                }
			}
		}

		/// <summary>
		/// Returns null rather than throwing when the file cannot be read or is not valid XML for
		/// this type. The loaded object keeps the path for later saves, but ApplicationPath is not
		/// part of the XML and must be set afterwards.
		/// </summary>
		public static PccPlusInstallation LoadFromDocument(String XMLFilePathName)
		{
			TextReader textReader = null;

			try
			{
				log.Debug("Reading settings from" + XMLFilePathName);

				XmlSerializer reader = new XmlSerializer(typeof(PccPlusInstallation));
				textReader = new StreamReader(XMLFilePathName);
				PccPlusInstallation returnObject = (PccPlusInstallation)reader.Deserialize(textReader);
				returnObject.StoragePath(XMLFilePathName);
				return returnObject;
			}
			catch (Exception ex)
			{
				log.Debug("Unable to load settings to" + XMLFilePathName, ex);
				return null;
			}
			finally
			{
				if (textReader != null)
				{
					textReader.Close();
				}
			}
		}


		/// <summary>
		/// ResourcePath and DataPath both return the data folder under ApplicationPath.
		/// </summary>
		public string ResourcePath()
		{
			return this.ApplicationPath() + @"\data";
		}

		/// <summary>
		/// Each name maps to &lt;name&gt;_plugin.dll in the resource folder. Names whose path
		/// resolves outside that folder are skipped, as are missing files and assemblies with no
		/// matching class. The result is always a collection, possibly empty.
		/// </summary>
		public PccTemplatePlugIn CreatePlugIn(string[] plugInNames)
		{
			PccPlugPlugInCollection plugins = new PccPlugPlugInCollection();
			foreach(string name in plugInNames)
			{
				log.Debug("Building Plugins:  " + name);
			}
			foreach(string name in plugInNames)
			{ 
				
				string fileName  = name + "_plugin.dll";
				log.Debug("Creating Plugin:  " + fileName);
				log.Debug("Searching for plugin at " + this.ResourcePath() + "\\" + fileName);
				string pluginPath = this.ResourcePath() + @"\" + fileName;
				if (!IsInResourcePath(pluginPath))
				{
					log.Debug("Plugin path outside of resource folder:  " + fileName);
					continue;
				}
				PccTemplatePlugIn plugin = PccTemplatePlugInBase.FromAssemlyFilePath(pluginPath, log);
				if(plugin != null)
				{
					log.Debug("Adding Plugin:  " + fileName);
					plugins.AddPlugIn(plugin);
				}
			}
			return plugins;
		}

		private bool IsInResourcePath(string aPath)
		{
			try
			{
				// Both paths are made absolute and the base gets a trailing separator, so a
				// sibling folder such as data2 fails the prefix test. A name like ..\x resolves
				// outside the folder and is rejected, and any exception from GetFullPath also
				// counts as outside.
				string basePath = Path.GetFullPath(this.ResourcePath());
				if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
				{
					basePath += Path.DirectorySeparatorChar;
				}
				return Path.GetFullPath(aPath).StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
			}
			catch (Exception)
			{
				return false;
			}
		}

		public string DocumentPath()
		{
			return m_storagePath;
		}
		
		public PccTemplatePlugIn CreateDefaultTemplatePlugIn()
		{
			return new PccDefaultFormProcessor();
		}

		public PccPlusTemplate CreateTemplate(string aTemplateName)
		{
			PccPlusTemplate newTemplate = new PccPlusTemplate(this);
			newTemplate.Name(aTemplateName);
			log.Debug("Created Template:  " + aTemplateName);

			return newTemplate;
		}

		/// <summary>
		/// Creates the concrete class to be used during an application session.
		/// </summary>
		public virtual PccPlusSession CreateSession()
		{
			log.Debug("Created Session");
			return new PccPlusSession(this);
		}

		public int ServicePort()
		{
			return m_servicePort;
		}

		public virtual SocketServer CreateSocketServer()
		{
			SocketServer returnObject = new SocketServer(this);
			log.Debug("Created SocketServer");
			return returnObject;
		}

		/// <param name="aTemplateFileName">the name of the template file the mail merge is created for</param>
		public virtual PccPlusMailMerge CreateMailMerge(string aTemplateFileName)
		{
			// The merge class is chosen by file extension without regard to case: .doc gives Word,
			// .pub gives Publisher, and anything else throws.
			string templateFileName = aTemplateFileName.ToLower();
			log.Debug("Creating MailMerge for " + aTemplateFileName);
			if (templateFileName.EndsWith(".doc"))
			{
				log.Debug("Created MsWordMailMerge for " + aTemplateFileName);
				return new MsWordMailMerge();
			}
			else if (templateFileName.EndsWith(".pub"))
			{
				log.Debug("Created MsPublisherMailMergefor " + aTemplateFileName);
				return new MsPublisherMailMerge();
			}
			 
			log.Debug("Unable to create MailMerge for " + aTemplateFileName);
			throw new Exception("Mail Merge Document Type not supported :: " + templateFileName);
		}

		/// <summary>
		/// Returns and instantatiates a ServiceRequest so that it can:
		/// 1) Be processed
		/// 2) Return its documentation
		/// </summary>
		public virtual ServiceRequest CreateRequest(string anRpmsString)
		{
			// The first piece names the request, and the second becomes its parameter string only
			// when there are exactly two pieces. An empty split or an unknown id yields a
			// NoOpServiceRequest.
			string[] peices= RpmsString.CarrotPeices(anRpmsString);
			string requestId		 = "";
			string requestParameters = "";
            bool isServerTransmit    = false;
			if (log.IsDebugEnabled)
			{
				log.Debug("Creating Request: " + anRpmsString);
			}
			if (peices.Length == 0)
			{ 
				log.Debug("NoOpServiceRequest service created");
				return new NoOpServiceRequest(this);
			}

			requestId = peices[0];
			// isServerTransmit is set to false and nothing here changes it, so PRINT_FORM yields
			// FormPrintRequestV25.
			isServerTransmit = false;
			switch (peices.Length)
			{
				case 2:
					requestParameters = peices[1];
					break;
				default:
					break;
			}
			
			if (PccPlusProtocol.PRINT_GRP_SYNC.Equals(requestId))
			{
				log.Debug("PrintGroupSyncRequest service created");
				return new PrintGroupSyncRequest(this);
			}
			else if(PccPlusProtocol.TEMPLATE_SYNC.Equals(requestId))
			{
				log.Debug("TemplateSyncRequest service created");
				return new TemplateSyncRequest(this);
			}
			else if(PccPlusProtocol.ABOUT.Equals(requestId))
			{
				log.Debug("AboutRequest service created");
				return new PccPlusApplicationStatusRequest(this);
			}
			else if(PccPlusProtocol.FILE_SEND.Equals(requestId))
			{
				log.Debug("FileSendRequest service created");
				return new FileSendRequest(this, requestParameters);
			}
            else if(PccPlusProtocol.PRINT_FORM.Equals(requestId))
			{
				log.Debug("FormPrintRequest service created");
			
                // for 2.5 return a different serice
				if (!isServerTransmit)
				{
					return new FormPrintRequestV25(this, requestParameters);
				}

                return new FormPrintRequest(this, requestParameters);
			}

			log.Debug("Unsupported request");
			return new NoOpServiceRequest(this);
		}

		public PrinterGroup CreatePrinterGroup(string aName, string aCode)
		{
			log.Debug("Create Printer Group:  " + aName + " ," + aCode);
			return new PrinterGroup(aName, aCode);
		}

		public Printer CreatePrinter(string aString)
		{
			log.Debug("Create Printer:  " + aString);
			return new Printer(aString);
		}
		public string DataPath()
		{
			return this.ApplicationPath() + @"\data";
		}
		public string TemplatesPath()
		{
			return this.ApplicationPath() + @"\templates";
		}
		/// <param name="aFileName">The name of the template, but with no path and not validated for existance</param>
		public string ExpandTempateFileName(string aFileName)
		{
			return this.TemplatesPath() + @"\" + aFileName;
		}
		public ArrayList TemplateFiles()
		{
			ArrayList returnArray = new ArrayList();
			// Only files whose names end in template.doc are listed, as bare file names.
			foreach (string file in Directory.GetFiles(this.TemplatesPath(), "*template.doc"))
			{
				returnArray.Add(Path.GetFileName(file));
			}
			return returnArray;
		}
		public string ApplicationPath()
		{
			return this.m_applicationPath;
		}
		public void ApplicationPath(string aString)
		{
			this.m_applicationPath = aString;
		}
		public ArrayList Templates()
		{
			ArrayList returnArray = new ArrayList();
			foreach(String name in TemplateFiles())
			{
				returnArray.Add(CreateTemplate(name));
			}
			return returnArray;
		}

		/// <summary>
		/// Finds the group that contains the printer.
		/// </summary>
		public PrinterGroup PrintersGroup(Printer aPrinter)
		{
			// Returns the first group whose Printers list contains the printer, as decided by the
			// printer's Equals, or null when no group does.
			foreach(PrinterGroup group in this.PrinterGroups())
			{
				if(group.Printers().Contains(aPrinter))
				{
					return group;
				}
			}
			return null;
		}
		/// <summary>
		/// The group must exist, or -3 is thrown, and printers in ignoreThesePrinters are dropped
		/// from a copy of its list. A remembered job counts only if its printer is still in this
		/// group; that printer must then remain after ignoring, or -2 is thrown, and be available,
		/// or -11 is thrown. Otherwise the first remaining printer that is installed and available
		/// is returned, or -2 is thrown. For example, for group A ignoring P1, with the last job on
		/// P2 in A, the result is P2 when P2 is available.
		/// </summary>
		public Printer FindServicingPrinter(string groupName, string referenceString, ArrayList ignoreThesePrinters)
		{
			PrinterGroup queriedGroup = FindPrinterGroup(groupName);
			log.Debug("Find Servicing Printer");
			if (queriedGroup == null)
			{
				throw new PccPlusPrintServiceException("No group named " + groupName, -3);
			}

			// A copy, so removing ignored printers does not change the group itself.
			ArrayList printersInService = new ArrayList(queriedGroup.Printers());
			foreach (Printer printer in ignoreThesePrinters)
			{
				printersInService.Remove(printer);
			}


			//The previous printer is given preference
			PrintJob previousJob = this.LastJob(referenceString);
			if (previousJob != null)
			{
				PrinterGroup previousGroup = this.PrintersGroup(previousJob.Printer());
				if (previousGroup == null)
				{
					previousJob = null;
				}
				else if (!previousGroup.GroupId().Equals(groupName))
				{
					previousJob = null;
				}
			}

			//find any printer
			if (previousJob == null)
			{
				if (printersInService.Count == 0)
				{
					throw new PccPlusPrintServiceException("No printer available.", -2);
				}
                foreach (Printer printer in printersInService)
                {
                    if (printer.IsInstalled() && printer.IsAvailableToPrint())
                    {
                        return printer;
                    }
                }
				throw new PccPlusPrintServiceException("No printer available.", -2);
			}

			//Return previous printer if it is available to print
			if (printersInService.Contains(previousJob.Printer()))
			{   
				Printer prev = previousJob.Printer();
				if (!prev.IsAvailableToPrint())
				{
					throw new PccPlusPrintServiceException("Printer available.", -11);
				}
				return previousJob.Printer();
			}

			throw new PccPlusPrintServiceException("Same printer not available.", -2);
		}

		public PrinterGroup FindPrinterGroup(string aString)
		{
			log.Debug("Find Printer Group");
			foreach(PrinterGroup group in this.PrinterGroups())
			{
				if(group.GroupId().Equals(aString))
				{
					return group;
				}
			}
			return null;
		}

		public PrintJob LastJob(string referenceString)
		{
			if (_stickyPrinters.ContainsKey(referenceString))
			{
                log.Debug("Found last job: " + referenceString);
				return _stickyPrinters[referenceString] as PrintJob;
			}
			return null;
		}

		public void JobComplete(PrintJob aJob)
		{
			// Pruning runs before the new job is stored, so the new job is never removed by it. A
			// later job with the same reference string replaces the earlier entry.
			this.VacuumStickyPrinters();
			_stickyPrinters[aJob.ReferenceString()] = aJob;
			log.Debug("Set last job: " + aJob.ReferenceString());
		}

		private void VacuumStickyPrinters()
		{
			// Below the ceiling nothing is pruned; with the default of 2000, pruning starts once
			// the table holds 2000 entries.
			if (_stickyPrinters.Count < m_stickyJobVacuumCeiling)
			{
				return;
			}

			log.Debug("Vacuumming Jobs: " + _stickyPrinters.Count);

			long currentTicks = DateTime.Now.Ticks;
			// The age limit is converted to ticks, so 4 hours gives 4*3600*10,000,000 =
			// 144,000,000,000, and jobs at least that old are dropped. Survivors are copied into a
			// new table while the old table's Values are enumerated.
			long youngestJob = ((long)m_stickyJobVacuumAgeInHours) * 60 * 60;
			youngestJob = youngestJob * TimeSpan.TicksPerSecond;
			ICollection list = _stickyPrinters.Values;
			_stickyPrinters = new Hashtable();

			foreach(PrintJob job in list)
			{
				if (currentTicks - job.TimeStamp().Ticks < youngestJob)
				{
					_stickyPrinters[job.ReferenceString()] = job;
				}
			}
			log.Debug("Vacuumming done, sticky jobs remaining: " + _stickyPrinters.Count);
		}

		public void AddPrinterGroup(PrinterGroup aGroup)
		{
			this.m_printerGroups.Add(aGroup);
		}

		public void RemovePrinterGroup(PrinterGroup aGroup)
		{
			this.m_printerGroups.Remove(aGroup);
		}

		public ArrayList PrinterGroups()
		{
			// Returns the live list, so changes made by callers affect the installation.
			return this.m_printerGroups;
		}

		public ArrayList PrintJobs()
		{
			// Returns a new, empty list on every call.
			return new ArrayList();
		}

		public bool IsDebugMode()
		{
			return true;
		}
	}
}
