using System;
using System.IO;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// Request data that writes itself to the wire. The receiving side rebuilds it through the
	/// type's (Stream) constructor, which may be non-public.
	/// </summary>
	public interface IRequestData
	{
		void Serialize(Stream stream);
	}
}
