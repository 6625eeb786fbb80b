using Word = Microsoft.Office.Interop.Word;
using System.Data.Odbc;

namespace PccPlus.Core
{
	/// <summary>
	/// Base class of the mail merge implementations.
	/// </summary>
	public class PccPlusMailMerge
	{
		#region Instance Variables
		/// <summary>
		/// Template and merge data are stored here and read back by subclasses through Template()
		/// and MergeData().
		/// </summary>
		private PccPlusTemplate m_template;
		private MergeDataList	m_mergeData;
		#endregion

		/// <summary>
		/// Default Construct of a MailMerge.
		/// </summary>
		public PccPlusMailMerge()
		{
		}

		/// <summary>
		/// return true if everything is ok.
		/// </summary>
		public virtual bool SetUp(PccPlusTemplate aTemplate)
		{
			// The base class cannot merge, so SetUp reports failure until a subclass overrides it.
			return false;
		}

		/// <returns>true if the merge was ok</returns>
		public virtual bool Merge()
		{
			return false;
		}

		/// <summary>
		/// TearDown succeeds by default, so a subclass that holds no resources need not override
		/// it.
		/// </summary>
		public virtual bool TearDown()
		{
			return true;
		}
		public virtual void Print(Printer aPrinter){}
		public void MergeData(MergeDataList aList)
		{m_mergeData = aList;}
		public MergeDataList MergeData()
		{return m_mergeData;}
		public virtual void Template(PccPlusTemplate aTemplate)
		{
			m_template = aTemplate;
		}
		public virtual PccPlusTemplate Template()
		{
			return m_template;
		}
		public virtual void Print(PrinterGroup aPrinter){}
	}
}
