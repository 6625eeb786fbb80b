namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for MsPublisherMailMerge.
	/// </summary>
	public class MsPublisherMailMerge : PccPlusMailMerge
	{
		/// <summary>
		/// Inherits every base behaviour, so SetUp and Merge report failure.
		/// </summary>
		public MsPublisherMailMerge()
		{}
	}
}
