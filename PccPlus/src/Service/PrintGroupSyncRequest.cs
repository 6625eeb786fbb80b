/*
 * Answers a printer group sync command. It sends each group as "id|label", joined by "^", and
 * returns 0. An empty group list returns -9 without sending anything, and any failure is rethrown
 * as a service exception with code -9.
 */
using System;
using System.Collections;
using PccPlus.Core;

namespace PccPlus.Service
{
	public class PrintGroupSyncRequest : ServiceRequest
	{
		public PrintGroupSyncRequest (Core.PccPlusInstallation anInstallation) : base (anInstallation)
		{
		}

		public override int Process (PccPlusConnection aConnection)
		{
			try {
				ArrayList groups = Installation ().PrinterGroups ();
				if (groups.Count == 0) {
					return -9;
				}
				
				string response = GenerateResponseString (groups);
				aConnection.SendResponse (response);
				
				return 0;
			} catch (Exception e) {
				throw new PccPlusPrintServiceException (e.Message, -9);
			}
		}

		private string GenerateResponseString (ArrayList aList)
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder ();
			// The flag puts "^" only between entries; groups (1,"A") and (2,"B") give "1|A^2|B".
			bool first = true;
			foreach (PrinterGroup g in aList) {
				if (first) {
					first = false;
				} else {
					sb.Append ("^");
				}
				sb.Append (g.GroupId ());
				sb.Append ("|");
				sb.Append (g.Label ());
			}
			return sb.ToString ();
		}
	}
}
