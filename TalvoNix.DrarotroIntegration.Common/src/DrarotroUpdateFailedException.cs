/*
 * Exception for a failed update. It carries no details, so its message is the UIContent text.
 */
#region NameSpaces

using System;
using TalvoNix.UserInterface;

#endregion

namespace TalvoNix.DrarotroIntegration.Common
{
    [Serializable]
	public class DrarotroUpdateFailedException : DrarotroServerException
	{
		public DrarotroUpdateFailedException() : base()
		{
		}
		public override string Message
		{
			get
			{
                return string.Format(UIContent.DrarotroUpdateFailedException);
            }
		}
	}
}
