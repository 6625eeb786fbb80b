/*
 * Runs the blocking accept loop on the installation's service port, listening on all interfaces.
 * Clients are served one at a time: accept, wrap the stream, open a new session on it, then close
 * the client. Each failure increments a counter through Panic, and each completed session resets
 * it through Relax. Shutdown, called from another thread, clears the flag and stops the listener,
 * which makes the pending accept throw and ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using log4net;

namespace PccPlus.Service
{
	public class SocketServer
	{
		private TcpListener m_listener;

		private TcpClient m_activeClient;

		private Core.PccPlusInstallation m_installation;

		private PccPlusConnection m_activeConnection;
	
		/// <summary>
		/// This is set to true only by StartUp, and cleared by Shutdown or by Panic after too many
		/// failures in a row.
		/// </summary>
		private bool operational = false;

		private int m_panicCount = 0;
			
		static readonly ILog log = LogManager.GetLogger ("Net");
		
		public SocketServer (Core.PccPlusInstallation anInstallation)
		{
			m_installation = anInstallation;
		}

		public bool IsRunning ()
		{
			return operational;
		}

		public void StartUp ()
		{
			int port = m_installation.ServicePort ();
			IPAddress ipAddress = IPAddress.Any;
			IPEndPoint ipLocalEndPoint = new IPEndPoint (ipAddress, port);
	
			m_listener = new TcpListener (ipLocalEndPoint);
			m_listener.Start ();

			operational = true;

			// StartUp does not return until this loop ends.
			while (operational) {
				try {
					log.Debug ("Waiting for incoming connection");
					
					m_activeClient = m_listener.AcceptTcpClient ();

					log.Debug ("Incoming connection accepted");

					m_activeConnection = new PccPlusConnection (m_activeClient.GetStream ());

					PccPlusSession s = m_installation.CreateSession ();
					s.OpenOn (m_activeConnection);

					// This is reached only when the session finished without throwing, so only
					// consecutive failures accumulate.
					Relax ();
				} catch (SocketException e) {
					Panic ();
					// If Shutdown already cleared the flag, this exception is the expected result
					// of stopping the listener.
					if (operational) {
						log.Debug ("Main service socket is now invalid", e);
					} else {
						log.Debug ("Main service socket has shutdown.");
					}
				} catch (Exception e) {
					Panic ();
					log.Debug ("Main service loop problem", e);
				} finally {
					if (m_activeClient != null) {
						m_activeClient.Close ();
						log.Debug ("Connection closed");
					}
				}
			}
		}

		public void Shutdown ()
		{
			operational = false;
			log.Debug ("Main service shutting down.");
			if (m_listener != null) {
				m_listener.Stop ();
			}
		}

		/// <summary>
		/// Only consecutive failures count; on the 51st in a row the loop stops. The last client, if
		/// it is still there, is told -1.
		/// </summary>
		private void Panic ()
		{
			m_panicCount++;
			if (m_panicCount > 50) {
				operational = false;
				if (m_activeConnection != null) {
					try {
						m_activeConnection.WriteResponseCode (-1);
					} catch (Exception e) {
						log.Debug ("The last client is gone", e);
					}
				}
			}
		}

		private void Relax ()
		{
			m_panicCount = 0;
		}
	}
}
