using System;
using System.IO;
using System.Reflection;
using log4net;

namespace PccPlus.Core
{
	/// <summary>
	/// Summary description for PccTemplatePlugInBase.
	/// </summary>
	public class PccTemplatePlugInBase : PccTemplatePlugIn
	{
		private PccPlusTemplate m_template;
		/// <summary>
		/// Creates the first class, in GetTypes order, that implements an interface with the given
		/// name, using its public parameterless constructor. Returns null when no class matches.
		/// </summary>
		static public object LoadPluginFromAssembly(Assembly anAssembly, string InterfaceTypeName)
		{
			Type[] types = anAssembly.GetTypes();

			foreach(Type cl in types)

			{
				//check whether the type is a class that implements the named interface
				if(cl.IsClass == true && cl.GetInterface(InterfaceTypeName) != null)
				{
					//if found the class which implements the interface then create a new instance of this class 
					return Activator.CreateInstance(cl);
				}
			}
			return null;
		}
		static public PccTemplatePlugIn  FromAssemlyFilePath(string aString, ILog aLog)
		{
			if(!File.Exists(aString))
			{
				return null;
			}
			// A missing file gives null. A matching class that is not a PccTemplatePlugIn fails
			// the cast below.
			object instance = LoadPluginFromAssembly(Assembly.LoadFile(aString), "PccTemplatePlugIn");
			aLog.Debug(instance == null?"PlugIn not created":"Created PlugIn " + instance.ToString());
			return (PccTemplatePlugIn)instance;
		}
		
		public PccTemplatePlugInBase()
		{
		}

		public virtual void Template(PccPlusTemplate aTemplate)
		{
			m_template = aTemplate;
		}

		public virtual PccPlusTemplate Template()
		{
			return m_template;
		}

		// The plug-in steps do nothing here but keep the template; merge and print are asked for.
		public virtual void FormSetup(PccPlusTemplate aTemplate)
		{
			Template(aTemplate);
		}

		public virtual void FormTearDown() {}
		public virtual void MergeSetup(PccPlusMailMerge aMerge) {}
		public virtual void MergeTearDown(PccPlusMailMerge aMerge) {}
		public virtual void PrintSetup() {}
		public virtual void PrintTearDown() {}

		public virtual bool RequiresPrint()
		{
			return true;
		}

		public virtual bool RequiresMerge()
		{
			return true;
		}
	}
}
