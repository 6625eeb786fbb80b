/*
 * Base class for request handlers. It stores the installation that subclasses reach through
 * Installation(), and its Process returns -1 unless overridden. The subclasses shown return 0 on
 * success.
 */
using PccPlus.Core;
using Microsoft.Office.Interop.Word;

namespace PccPlus.Service
{
    public class ServiceRequest
    {
        private PccPlus.Core.PccPlusInstallation m_installation;

        public ServiceRequest(PccPlus.Core.PccPlusInstallation anInstallation)
        {
            m_installation = anInstallation;
        }

        public virtual int Process(PccPlusConnection aConnection)
        {
            return -1;
        }

        public PccPlus.Core.PccPlusInstallation Installation()
        {
            return m_installation;
        }
    }
}
