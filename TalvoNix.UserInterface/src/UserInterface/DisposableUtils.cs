using System;
using System.Reflection;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Releases what an IHDDisposable holds: every disposable field of the object and its base
	/// classes is disposed and cleared, except fields marked [NonDisposable] (cleared only with
	/// SetToNull). Runs once per object.
	/// </summary>
	public static class DisposableUtils
	{
		public static void Dispose(IHDDisposable target)
		{
			if (target.IsHDDisposed || target.IsHDDisposing)
				return;
			target.IsHDDisposing = true;
			try
			{
				for (Type type = target.GetType(); type != null && type != typeof(object); type = type.BaseType)
				{
					foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (field.IsInitOnly || field.FieldType.IsValueType)
							continue;
						NonDisposableAttribute nonDisposable = (NonDisposableAttribute)Attribute.GetCustomAttribute(field, typeof(NonDisposableAttribute));
						if (nonDisposable != null)
						{
							if (nonDisposable.SetToNull)
								field.SetValue(target, null);
							continue;
						}
						IDisposable value = field.GetValue(target) as IDisposable;
						if (value == null || ReferenceEquals(value, target))
							continue;
						value.Dispose();
						field.SetValue(target, null);
					}
				}
			}
			finally
			{
				target.IsHDDisposing = false;
				target.IsHDDisposed = true;
			}
		}
	}
}
