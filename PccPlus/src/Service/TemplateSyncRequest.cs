/*
 * Answers a template sync command by sending the template file paths joined by "^" and returning
 * 0. An empty list returns -10 without sending anything, and any failure is rethrown as a service
 * exception with code -10.
 */
using System;
using System.Collections;
using PccPlus.Core;

namespace PccPlus.Service
{
	public class TemplateSyncRequest : ServiceRequest
	{
		public TemplateSyncRequest (Core.PccPlusInstallation anInstallation) : base (anInstallation)
		{
		}

		public override int Process (PccPlusConnection aConnection)
		{
			try {
				ArrayList templateFilePaths = Installation ().TemplateFiles ();
				if (templateFilePaths.Count == 0) {
					return -10;
				}
				
				string response = GenerateResponseString (templateFilePaths);
				aConnection.SendResponse (response);
				
				return 0;
			} catch (Exception e) {
				throw new PccPlusPrintServiceException (e.Message, -10);
			}
		}

		private string GenerateResponseString (ArrayList aList)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			// Separators go only between paths, so "a" and "b" give "a^b", and a single path is
			// sent unchanged.
			bool first = true;
			foreach (string s in aList) {
				if (first) {
					first = false;
				} else {
					sb.Append ("^");
				}
				sb.Append (s);
			}
			return sb.ToString ();
		}
	}
}
