using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// A method call (or property get/set) carried by a request and run where the request is
	/// processed. A Type target means a static member of that type. An argument given as a Type
	/// stands for a null of that type (so the right overload is found). Registered marshallers
	/// turn live objects into forms that travel and back again.
	/// </summary>
	[Serializable]
	public class WorkRequest
	{
		/// <summary>
		/// Turns live objects into travelling forms (Marshal) and back (Unmarshal).
		/// </summary>
		public interface IMarshaller
		{
			object Marshal(WorkRequest request, object obj, out bool isHandled);
			object Unmarshal(WorkRequest request, object obj, out bool isHandled, out bool isInvalid);
		}

		private const BindingFlags MemberFlags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;

		private static readonly List<IMarshaller> mMarshallers = new List<IMarshaller>();

		protected object mTarget;
		protected object mMarshalledTarget;
		protected object[] mArgs;
		protected object[] mMarshalledArgs;
		protected string mMethodName;
		protected string mPropertyName;
		private string mTaskName;

		/// <summary>
		/// For derived requests that set their fields themselves.
		/// </summary>
		protected WorkRequest()
		{
		}

		public WorkRequest(object target, string methodName, string propertyName, string taskName, params object[] args)
		{
			mTarget = target;
			mMethodName = methodName;
			mPropertyName = propertyName;
			mTaskName = taskName;
			mArgs = args;

			if (AllowConstructorMarshalling)
			{
				MarshalTargetAndArguments();
			}
		}

		/// <summary>
		/// Adds a marshaller; each object is offered to the marshallers in the order added.
		/// </summary>
		public static void RegisterMarshaller(IMarshaller marshaller)
		{
			lock (mMarshallers)
			{
				if (!mMarshallers.Contains(marshaller))
				{
					mMarshallers.Add(marshaller);
				}
			}
		}

		/// <summary>
		/// Whether the constructor marshals the target and arguments.
		/// </summary>
		protected virtual bool AllowConstructorMarshalling
		{
			get { return true; }
		}

		public object Target
		{
			get { return (mTarget != null) ? mTarget : mMarshalledTarget; }
		}

		public string MethodName
		{
			get { return mMethodName; }
		}

		/// <summary>
		/// The arguments, live or, once marshalled, in their marshalled form.
		/// </summary>
		public object[] Args
		{
			get { return (mArgs != null) ? mArgs : mMarshalledArgs; }
		}

		public string PropertyName
		{
			get { return mPropertyName; }
		}

		public string TaskName
		{
			get { return mTaskName; }
			set { mTaskName = value; }
		}

		public void SetTarget(object target)
		{
			mTarget = target;
			mMarshalledTarget = null;
		}

		/// <summary>
		/// Replaces the target and the arguments by their marshalled forms where a marshaller
		/// handles them; the others are kept as they are.
		/// </summary>
		protected void MarshalTargetAndArguments()
		{
			IMarshaller[] marshallers = GetMarshallers();
			if (marshallers.Length == 0)
			{
				return;
			}

			if (mTarget != null && !(mTarget is Type))
			{
				mMarshalledTarget = Marshal(marshallers, mTarget);
				mTarget = null;
			}

			if (mArgs != null)
			{
				object[] marshalledArgs = new object[mArgs.Length];
				for (int i = 0; i < mArgs.Length; i++)
				{
					marshalledArgs[i] = Marshal(marshallers, mArgs[i]);
				}

				mMarshalledArgs = marshalledArgs;
				mArgs = null;
			}
		}

		private object Marshal(IMarshaller[] marshallers, object obj)
		{
			if (obj == null)
			{
				return null;
			}

			foreach (IMarshaller marshaller in marshallers)
			{
				bool isHandled;
				object marshalled = marshaller.Marshal(this, obj, out isHandled);
				if (isHandled)
				{
					return marshalled;
				}
			}

			return obj;
		}

		private object Unmarshal(IMarshaller[] marshallers, object obj, ref bool isInvalid)
		{
			if (obj == null)
			{
				return null;
			}

			foreach (IMarshaller marshaller in marshallers)
			{
				bool isHandled;
				bool isObjectInvalid;
				object unmarshalled = marshaller.Unmarshal(this, obj, out isHandled, out isObjectInvalid);
				if (isHandled)
				{
					isInvalid |= isObjectInvalid;
					return unmarshalled;
				}
			}

			return obj;
		}

		private static IMarshaller[] GetMarshallers()
		{
			lock (mMarshallers)
			{
				return mMarshallers.ToArray();
			}
		}

		/// <summary>
		/// Runs the call and returns its result. Exceptions of the called member are thrown as
		/// they are. A call whose marshalled objects can no longer be found returns null.
		/// </summary>
		public object Invoke()
		{
			IMarshaller[] marshallers = GetMarshallers();
			bool isInvalid = false;

			object target = (mTarget != null || mMarshalledTarget == null) ? mTarget : Unmarshal(marshallers, mMarshalledTarget, ref isInvalid);
			object[] args = mArgs;
			if (args == null && mMarshalledArgs != null)
			{
				args = new object[mMarshalledArgs.Length];
				for (int i = 0; i < args.Length; i++)
				{
					args[i] = Unmarshal(marshallers, mMarshalledArgs[i], ref isInvalid);
				}
			}

			if (isInvalid)
			{
				Utils.Log(false, "Work request skipped because its objects are no longer valid: {0}", this);
				return null;
			}

			if (target == null)
			{
				throw new InvalidOperationException(string.Format("The work request '{0}' has no target.", mMethodName ?? mPropertyName));
			}

			Type type = (target is Type) ? (Type)target : target.GetType();
			BindingFlags flags = MemberFlags | ((target is Type) ? BindingFlags.Static : BindingFlags.Instance);
			object instance = (target is Type) ? null : target;
			// A private member of a base class is found only on the class that declares it.
			while (type.BaseType != null && type.GetMember(mMethodName ?? mPropertyName, flags).Length == 0)
				type = type.BaseType;

			object[] callArgs = (args == null) ? new object[0] : (object[])args.Clone();
			Type[] argTypes = new Type[callArgs.Length];
			bool isEveryArgTyped = true;
			for (int i = 0; i < callArgs.Length; i++)
			{
				if (callArgs[i] is Type)
				{
					argTypes[i] = (Type)callArgs[i];
					callArgs[i] = null;
				}
				else if (callArgs[i] == null)
				{
					isEveryArgTyped = false;
				}
				else
				{
					argTypes[i] = callArgs[i].GetType();
				}
			}

			try
			{
				if (mPropertyName != null)
				{
					PropertyInfo property = type.GetProperty(mPropertyName, flags);
					if (property == null)
					{
						throw new MissingMemberException(type.FullName, mPropertyName);
					}

					if (callArgs.Length == 0)
					{
						return property.GetValue(instance, null);
					}

					property.SetValue(instance, callArgs[0], null);
					return null;
				}

				MethodInfo method = isEveryArgTyped ? type.GetMethod(mMethodName, flags, null, argTypes, null) : null;
				if (method != null)
				{
					return method.Invoke(instance, callArgs);
				}

				return type.InvokeMember(mMethodName, flags | BindingFlags.InvokeMethod, null, instance, callArgs);
			}
			catch (TargetInvocationException ex) when (ex.InnerException != null)
			{
				ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
				throw;
			}
		}

		protected static string ConvertToString(object value)
		{
			if (value is Type)
			{
				return ((Type)value).FullName;
			}

			return Utils.ConvertToString(value);
		}

		public override string ToString()
		{
			object target = Target;
			object[] args = (mArgs != null) ? mArgs : mMarshalledArgs;
			string[] argStrings = (args == null) ? new string[0] : Array.ConvertAll(args, arg => ConvertToString(arg));

			return string.Format("WorkRequest (Target={0},Method={1},Task={2},Args={3})", ConvertToString(target),
				mMethodName ?? mPropertyName, mTaskName, string.Join(",", argStrings));
		}
	}
}
