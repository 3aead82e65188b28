/*
 * Holds one display flag and twelve numbered category flags, all false by default, and can copy
 * them through Clone.
 */
using System;
namespace TalvoNix.UtilityServices.Configuration
{
	[Serializable]
	public class AccruedCostsSettings : ICloneable
	{
		public bool IsDisplay { get; set; }
		public bool IsCategory1 { get; set; }
		public bool IsCategory2 { get; set; }
		public bool IsCategory3 { get; set; }
		public bool IsCategory4 { get; set; }
		public bool IsCategory5 { get; set; }
		public bool IsCategory6 { get; set; }
		public bool IsCategory7 { get; set; }
		public bool IsCategory8 { get; set; }
		public bool IsCategory9 { get; set; }
		public bool IsCategory10 { get; set; }
		public bool IsCategory11 { get; set; }
		public bool IsCategory12 { get; set; }

		public Object Clone()
		{
			// MemberwiseClone copies each bool by value, so editing the copy leaves the original
			// unchanged; reference-typed members added later would be shared.
			return this.MemberwiseClone();
		}
	}
}
