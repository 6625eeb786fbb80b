/*
 * Reads printer groups and their printers from an Access database file over ODBC and turns them
 * into PrinterGroup objects. LoadFrom loads both tables into memory on one connection and closes
 * it, then picks each group's printer rows by GroupId. LoadPrintInfoInto runs LoadFrom against
 * IlcPrintSvc.mdb in the installation's application path and appends every group to the
 * installation.
 */
using System;
using System.Drawing.Printing;
using System.IO;
using System.Data;
using System.Data.Odbc;
using System.Collections;

namespace PccPlus.Core
{
	/// <summary>
	/// Loads the printer groups and their printers from the Access database.
	/// </summary>
	public class MdbPrinterInfoInterface
	{
		public MdbPrinterInfoInterface()
		{
		}
		public ArrayList LoadFrom(string aDatabaseFileName)
		{
			string dbString = "Driver=" +
				"{Microsoft Access Driver (*.mdb)}" + 
				";Dbq=" + aDatabaseFileName;
			OdbcConnection cnn = new OdbcConnection(dbString);

			//Query db
			cnn.Open();
			OdbcDataAdapter da = new OdbcDataAdapter();
			DataTable groups = new DataTable();
			DataTable printers = new DataTable();

			da.SelectCommand = new OdbcCommand("SELECT * FROM ILC_PrinterGroups", cnn);
			da.Fill(groups);

			// ORDER BY Priority is the only ordering applied here, because Select below is called
			// without a sort expression.
			da.SelectCommand = new OdbcCommand("SELECT * FROM ILC_Printers ORDER BY Priority", cnn);
			da.Fill(printers);
				
			cnn.Close();
			
			//Process DB Records
			ArrayList returnArray = new ArrayList();
			PrinterGroup aGroup;
			foreach (DataRow record in groups.Rows)
			{
				aGroup = new PrinterGroup(record["GroupDesc"].ToString(), 
					record["GroupId"].ToString());

				// Single quotes in the id are doubled so the whole id stays one string literal in
				// the filter expression, e.g. A'1 becomes 'A''1'. A group with no matching rows is
				// still added, with no printers.
				DataRow[] results = printers.Select("GroupId='" +
					aGroup.GroupId().Replace("'", "''") + "'");

				foreach (DataRow printerRecord in results)
				{
					aGroup.AddPrinter(new Printer(printerRecord["Name"].ToString()));
				}
				returnArray.Add(aGroup);
			}

			return returnArray;
		}

		public static void LoadPrintInfoInto(PccPlusInstallation anInstallation)
		{
			MdbPrinterInfoInterface printInfoLoader = new MdbPrinterInfoInterface();
			ArrayList printGroupsNamed = printInfoLoader.LoadFrom(Path.Combine(anInstallation.ApplicationPath(),
				"IlcPrintSvc.mdb"));
			foreach (PrinterGroup aGroup in printGroupsNamed)
			{
				anInstallation.AddPrinterGroup(aGroup);
			}
		}
	}
}
