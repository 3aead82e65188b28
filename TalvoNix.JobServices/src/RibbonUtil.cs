using System;
using System.Collections.Generic;
using System.Linq;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// The ribbon layouts of the windows, by window type, as registered with
	/// <see cref="SetRibbonLayout"/>.
	/// </summary>
	public static class RibbonUtil
	{
		/// <summary>The name of the ribbon category that holds the action buttons.</summary>
		public const string ActionCategoryName = "Actions";

		public static Dictionary<Type, List<RibbonLayoutInfo>> RibbonLayoutInfosByType { get; } = new Dictionary<Type, List<RibbonLayoutInfo>>();

		public static void SetRibbonLayout(Type dialogType, List<RibbonLayoutInfo> layoutInfos)
		{
			lock (RibbonLayoutInfosByType)
			{
				RibbonLayoutInfosByType[dialogType] = layoutInfos;
			}
		}

		/// <summary>The button of the window's ribbon bound to the action; null when there is none.</summary>
		public static RibbonActionInfo FindButtonByActionIdentifier(Type dialogType, string actionIdentifier)
		{
			List<RibbonLayoutInfo> layoutInfos;
			lock (RibbonLayoutInfosByType)
			{
				if (dialogType == null || !RibbonLayoutInfosByType.TryGetValue(dialogType, out layoutInfos))
					return null;
			}
			return layoutInfos.OfType<RibbonActionInfo>().FirstOrDefault(i => i.ActionID == actionIdentifier);
		}
	}
}
