using System;
using System.Globalization;

namespace TalvoNix.NetworkServices.Client
{
	/// <summary>
	/// Where the server is: host and port, written "Host=name;Port=8004".
	/// </summary>
	[Serializable]
	public class ConnectionString
	{
		private readonly string mHost;
		private readonly int mPort;

		public ConnectionString(string host, int port)
		{
			mHost = host;
			mPort = port;
		}

		/// <summary>
		/// Reads "Host=...;Port=..." (names in any case, in any order).
		/// </summary>
		public ConnectionString(string connectionString)
		{
			// Parts without '=' and unknown names are skipped. A repeated name keeps its last
			// value.
			foreach (string part in (connectionString ?? string.Empty).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
			{
				int index = part.IndexOf('=');
				if (index < 0)
				{
					continue;
				}

				string name = part.Substring(0, index).Trim();
				string value = part.Substring(index + 1).Trim();

				if (string.Equals(name, "Host", StringComparison.OrdinalIgnoreCase))
				{
					mHost = value;
				}
				else if (string.Equals(name, "Port", StringComparison.OrdinalIgnoreCase))
				{
					// A port that is not numeric makes int.Parse throw.
					mPort = int.Parse(value, CultureInfo.InvariantCulture);
				}
			}

			// Requires a non-empty host and a positive port. For example, "Port=8004" alone
			// throws.
			if (string.IsNullOrEmpty(mHost) || mPort <= 0)
			{
				throw new ArgumentException(string.Format("'{0}' does not name a host and a port.", connectionString), "connectionString");
			}
		}

		public string Host
		{
			get { return mHost; }
		}

		public int Port
		{
			get { return mPort; }
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "Host={0};Port={1}", mHost, mPort);
		}
	}
}
