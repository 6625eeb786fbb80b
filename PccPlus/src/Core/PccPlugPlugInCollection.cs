/*
 * A composite plug-in that forwards each form, merge and print step to every added plug-in, in the
 * order the plug-ins were added.
 */
using System.Collections;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for PccPlusPlugInCollection.
	/// </summary>
	public class PccPlugPlugInCollection:PccTemplatePlugIn
	{
		/// <summary>
		/// The plug-ins in the order they were added; each step below walks them front to back.
		/// </summary>
		ArrayList m_plugins = new ArrayList();

		public PccPlugPlugInCollection()
		{
		}

		public void AddPlugIn(PccTemplatePlugIn aPlugIn)
		{
			m_plugins.Add(aPlugIn);
		}

		public void FormSetup(PccPlusTemplate aTemplate)
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.FormSetup(aTemplate);
			}
		}

		public void FormTearDown()
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.FormTearDown();
			}
		}

		public void MergeSetup(PccPlusMailMerge aMerge)
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.MergeSetup(aMerge);
			}
		}

		public void MergeTearDown(PccPlusMailMerge aMerge)
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.MergeTearDown(aMerge);
			}
		}

		public void PrintSetup()
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.PrintSetup();
			}
		}

		public void PrintTearDown()
		{
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				plugIn.PrintTearDown();
			}
		}

		public bool RequiresPrint()
		{
			// True as soon as any plug-in asks for printing; if every added plug-in declines, the
			// result is false.
			foreach(PccTemplatePlugIn plugIn in this.m_plugins)
			{
				if(plugIn.RequiresPrint())
				{
					return true;
				}
			}
			// With no plug-ins the form is printed as usual.
			return m_plugins.Count == 0;
		}

		public bool RequiresMerge()
		{
			// Always false, whatever the added plug-ins would answer.
			return false;
		}

	}
}
