using System;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Marks a field that DisposableUtils.Dispose must not dispose (it is owned elsewhere); with
	/// SetToNull the field is only cleared.
	/// </summary>
	[AttributeUsage(AttributeTargets.Field)]
	public class NonDisposableAttribute : Attribute
	{
		public bool SetToNull { get; set; }
	}
}
