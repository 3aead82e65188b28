using System;
using System.Reflection;

namespace TalvoNix.UtilityServices.Configuration
{
	/// <summary>
	/// String helpers. GetPropertyName gives the name of the property a getter delegate reads
	/// (for example "WbsCode" for i => i.WbsCode), so column names can be written as property
	/// reads that the compiler checks.
	/// </summary>
	public static class StringLib
	{
		private const byte OpCodeCall = 0x28;
		private const byte OpCodeCallVirt = 0x6F;

		/// <summary>
		/// The name of the last property the delegate's body reads.
		/// </summary>
		public static string GetPropertyName<T>(Func<T, object> getter)
		{
			MethodInfo method = getter.Method;
			byte[] il = method.GetMethodBody().GetILAsByteArray();
			string name = null;
			for (int i = 0; i + 4 < il.Length; i++)
			{
				if (il[i] != OpCodeCall && il[i] != OpCodeCallVirt)
					continue;
				int token = BitConverter.ToInt32(il, i + 1);
				MethodBase called;
				try
				{
					called = method.Module.ResolveMethod(token, method.DeclaringType?.GetGenericArguments(), method.GetGenericArguments());
				}
				catch (ArgumentException)
				{
					continue;
				}
				if (called.IsSpecialName && called.Name.StartsWith("get_"))
				{
					name = called.Name.Substring(4);
					i += 4;
				}
			}
			if (name == null)
				throw new ArgumentException("The delegate reads no property.", nameof(getter));
			return name;
		}
	}
}
