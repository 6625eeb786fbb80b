namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for PccPlusForm.
	/// </summary>
	public class PccPlusForm
	{
		/// <summary>
		/// Holds no state and has only a default constructor.
		/// </summary>
		public PccPlusForm()
		{
		}
	}
}
