/*
 * Describes one merge template that belongs to an installation. It derives the template and header
 * file names from the names it is given, and builds their full paths under the installation's
 * templates folder. Call Name and HeaderName first: until then the file-name getters return null,
 * and TemplatePath and HeaderPath return a path that ends in a bare backslash.
 */
using System;

namespace PccPlus.Core
{
    public class PccPlusTemplate
    {
        private PccPlusInstallation m_installation;
        
        private string m_name;
        private string m_templateFileName;
        private string m_resourcePath;
        private string m_headerFileName;

        /// <summary>
        /// Nothing in this class assigns this array except its initializer, so CreatePlugIn always
        /// passes an empty list of names.
        /// </summary>
        private string[] m_plugInNames = new string[] { };

        public PccPlusTemplate(PccPlusInstallation anInstallation)
        {
            m_installation = anInstallation;
        }
        public string TemplateFileName()
        {
            return m_templateFileName;
        }

        public string HeaderFileName()
        {
            return m_headerFileName;
        }

        public string Name()
        {
            return m_name;
        }

        public void Name(string aString)
        {
            m_name = aString;
            // A name without a dot gets the suffix, so "Intake" becomes "Intake_template.doc",
            // while "Intake.dot" is used as given. aString must not be null because IndexOf is
            // called on it.
            m_templateFileName = Name().IndexOf(".") == -1 ? Name() + "_template.doc" : Name();
        }

        public void HeaderName(string aString)
        {
            m_headerFileName = aString + "_header.txt";
        }

        public PccTemplatePlugIn CreatePlugIn()
        {
            return m_installation.CreatePlugIn(m_plugInNames);
        }
        
        public string ResourcePath()
        {
            // The path is read from the installation on first use and then cached, so later
            // changes there are not seen.
            if(m_resourcePath == null)
            {
                m_resourcePath = m_installation.ResourcePath();
            }

            return m_resourcePath;
        }
      
        public string TemplatePath()
        {
            return m_installation.TemplatesPath() + "\\" + TemplateFileName();
        }

        public string HeaderPath()
        {
            return m_installation.TemplatesPath() + "\\" + HeaderFileName();
        }

        public PccPlusInstallation Installation()
        {
            return m_installation;
        }
    }
}
