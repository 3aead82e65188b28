using System;
using System.Collections;
using System.Windows.Forms;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// This is the arguments object used by the ControlEnter and ControlLeave events.  It has
	/// been marked serialized so it can be sent across a soap connection.
	/// </summary>
	[Serializable]
	public class InputStatusEventArgs
	{
		/// <summary>
		/// Controls cannot be serialized, so only ControlName and ColumnName travel with the event.
		/// </summary>
		[NonSerialized]
		public Control Control;
		public string ControlName;
		public string ColumnName;
		private MarshalledBusinessObjectArrayList mBusinessObjects;

		public InputStatusEventArgs(InputControlEventArgs e)
		{
			Control = e.Control;
			// Throws if the source arguments carry no control.
			ControlName = Control.Name;
			ColumnName = e.ColumnName;
			mBusinessObjects = new MarshalledBusinessObjectArrayList(e.BusinessObjects);
		}

		public ArrayList BusinessObjects
		{
			get { return mBusinessObjects.GetBusinessObjects(); }
		}

		public bool ContainsAnyOf(IEnumerable businessObjects)
		{
			// Compares by reference identity only; equal but distinct copies do not match.
			if( businessObjects != null && BusinessObjects != null )
			{
				foreach( BusinessObject bo in BusinessObjects )
				{
					foreach( BusinessObject compare in businessObjects )
					{
						if( (object) bo == (object) compare )
						{
							return true;
						}
					}
				}
			}
			return false;
		}
	}
}
