/*
 * Handles one client exchange: the session reads a single command block from the connection and
 * asks the installation to turn it into a request. It then runs that request and writes exactly
 * one response code back. The code is the request's own result, or the code carried by a
 * PccPlusPrintServiceException, or -1 for any other failure.
 */
using System;
using System.Management;
using log4net;

namespace PccPlus.Service
{
	public class PccPlusSession
	{
		private ServiceRequest m_request;

		private PccPlusConnection m_connection;

		private Core.PccPlusInstallation m_installation;

		public PccPlusSession (Core.PccPlusInstallation anInstallation)
		{
			m_installation = anInstallation;
		}

		public void OpenOn (PccPlusConnection aConnection)
		{
			m_connection = aConnection;

			int status = -1;

			try {
				m_request = CreateRequest (aConnection.ReadBlock ());
				status = m_request.Process (aConnection);
			} catch (PccPlusPrintServiceException e) {
				// Service exceptions carry their own code; for example, a failed printer group
				// sync reports -9 here rather than -1.
				status = e.ErrorCode ();
			} catch (Exception e) {
				log.Debug ("Trying to starting new session", e);
				status = -1;
			}

			// This runs after every path through the try, so the client always gets a status; if
			// this write throws, the exception reaches the caller.
			aConnection.WriteResponseCode (status);
		}
		
		private void exit (int anExitCode)
		{
			log.Debug ("Exiting session: " + anExitCode);
			Connection ().WriteResponseCode (anExitCode);
		}

		private ServiceRequest CreateRequest (string aCommand)
		{
			return Installation ().CreateRequest (aCommand);
		}

		public PccPlusConnection Connection ()
		{
			return m_connection;
		}

		public Core.PccPlusInstallation Installation ()
		{
			return m_installation;
		}

		static readonly ILog log = LogManager.GetLogger ("Net");
	}
}
