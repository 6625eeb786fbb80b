namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for PccDefaultFormProcessor.
	/// </summary>
	public class PccDefaultFormProcessor:PccTemplatePlugInBase
	{
		/// <summary>
		/// Adds nothing to PccTemplatePlugInBase; CreateDefaultTemplatePlugIn returns it.
		/// </summary>
		public PccDefaultFormProcessor()
		{
		}
	}

	
}
