namespace PccPlus.Core
{
	/// <summary>
	/// The steps a form passes through; FormPrintRequestV25 calls each in turn around the merge
	/// and the print.
	/// </summary>
	public interface PccTemplatePlugIn
	{
		void FormSetup(PccPlusTemplate aTemplate);
		void FormTearDown();
		void MergeSetup(PccPlusMailMerge aMerge);
		void MergeTearDown(PccPlusMailMerge aMerge);
		void PrintSetup();
		void PrintTearDown();
		bool RequiresPrint();
		bool RequiresMerge();
	}
}
