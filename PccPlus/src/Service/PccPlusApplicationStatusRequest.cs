/*
 * Answers a status query with one line of tilde-separated fields: a fixed service name, the
 * version of the entry assembly and the current local time. Any failure becomes a
 * PccPlusPrintServiceException with code -1.
 */
using System;
using System.Reflection;

namespace PccPlus.Service
{
    public class PccPlusApplicationStatusRequest : ServiceRequest
    {
        public PccPlusApplicationStatusRequest(PccPlus.Core.PccPlusInstallation anInstallation)
            : base(anInstallation)
        {
        }

        public override int Process(PccPlusConnection aConnection)
        {
            try
            {
                string response = GenerateResponseString();
                aConnection.SendResponse(response);
                return 0;
            }
            catch (Exception e)
            {
                throw new PccPlusPrintServiceException(e.Message, -1);
            }
        }

        protected String GenerateResponseString()
        {
            // The three fields can be split apart again with RpmsString.TildaPeices.
            return "PCC+ Print Service~" + Assembly.GetEntryAssembly().GetName().Version.ToString() + "~" + DateTime.Now.ToString();
        }
    }
}
