using System.Text;
using System.IO;
using System;

using log4net;

namespace PccPlus.Service {
	/// <summary>
	/// An ASCII exchange in which each received chunk is acknowledged with "1".
	/// </summary>
	public class PccPlusConnection {
		private static readonly ILog log = LogManager.GetLogger("Net");
		private Stream m_stream;

		public PccPlusConnection(Stream aStream) {
			m_stream = aStream;
		}
		/*
		* This method tries to read up to 512 bytes from the client connection
		* this is much faster than constantly using Read(1)
		* But after all data has been read we will return less than  512 byes 
		*/
		public string ReadBlock() {
			int maxBytes = 512;
			byte[] bytes = new byte[maxBytes];
			// Read may return fewer than 512 bytes. Decoding as ASCII gives one character per
			// byte.
			int bytesRead = m_stream.Read(bytes, 0, maxBytes);
			string response = Encoding.ASCII.GetString(bytes, 0, bytesRead);
			return response;
		}
		public void WriteResponseCode(Int32 anInteger) {
			Write(anInteger.ToString());
		}
		public void Write(String aString) {
			var bytes = Encoding.ASCII.GetBytes(aString);
			m_stream.Write(bytes, 0, bytes.Length);
			m_stream.Flush();
		}

		public string ReadRequest(int expectedDataLength) {
			var messageBuilder = new StringBuilder(2000);
			string message = "";
			bool complete = false;
			Write("1"); //Confirm connection complete
			try {
				while (!complete) {
					String messagePart = ReadBlock();
					// The whole block is compared, so STOP_MSG is recognised only when it arrives
					// alone in one read.
					if (messagePart.Equals(PccPlusProtocol.STOP_MSG)) {
						complete = true;
						message = messageBuilder.ToString();
						// Length is counted in characters, which equals bytes under ASCII. On a
						// mismatch the client gets -6 and the caller gets "".
						if (message.Length != expectedDataLength) {
							WriteResponseCode(-6);
							message = "";
						}
					}
					else {
						messageBuilder.Append(messagePart);
						Write("1");
					} //end if its a message that should be complete
				} //end while not complete
			}
			catch (Exception e) {
				log.Debug("Error while processing connnection", e);
				WriteResponseCode(-1);
				message = "";
			}
			return message;
		}
		public bool SendResponse(String aString) {
			int i = 0;
			bool complete = false;
			// The header is START_MSG^length. Each "1" from the client gets the next chunk of at
			// most 500 characters, then STOP_MSG. Example: 1200 characters go as 500, 500, 200,
			// then STOP_MSG. Any reply other than "1" aborts with false, and the final reply must
			// be "0" for success.
			Write(PccPlusProtocol.START_MSG + "^" + aString.Length);
			while (!complete) {
				var response = ReadBlock();
				if (response.Equals("1")) { //1 == Not Finished
					if (i < aString.Length) {
						int sendLength = Math.Min(aString.Length - i, 500);
						Write(aString.Substring(i, sendLength));
						i = i + sendLength;
					}
					else {
						Write(PccPlusProtocol.STOP_MSG);
						complete = true;
					}
				}
				else {
					return false;
				}
			} //end while not complete			
			var readResponse = ReadBlock();
			return readResponse.Equals("0");
		}
	}
}
