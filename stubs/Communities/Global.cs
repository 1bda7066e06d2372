// Stand-in for Communities.Global of the larger system, which can't be had here: it writes one
// notification file per community to Outbox/ in the working folder.
using System;
using System.IO;

namespace Communities
{
	public class Global
	{
		/// <summary>
		/// communities: IDs separated by commas.
		/// </summary>
		public string SendNotifications (string communities, string subject, string msg)
		{
			if (communities.Trim () == "")
				throw new ArgumentException ("No se indicaron comunidades");
			string[] ids = communities.Split (',');
			Directory.CreateDirectory ("Outbox");
			foreach (string id in ids)
				File.WriteAllText (Path.Combine ("Outbox", "Community-" + id.Trim () + "-" + Guid.NewGuid () + ".txt"), subject + "\n\n" + msg);
			return "<Enlace v=\"1.0\"><Result status=\"ok\" code=\"" + ids.Length + "\"/></Enlace>";
		}
	}
}
