using System;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// A lookup editor whose Properties are a RepositoryItemLookUpEditEx: while its list is open
	/// the user is finding a row (FindEnter, then FindLeave when it closes), and a display value
	/// may be supplied by CustomGetDisplayValueByKeyValue instead of being searched for.
	/// </summary>
	public class LookUpEditEx : LookUpEdit
	{
		public LookUpEditEx()
		{
			Popup += (sender, e) => Properties.RaiseFindEnter(this);
			Closed += (sender, e) => Properties.RaiseFindLeave(this);
		}

		protected override RepositoryItem CreateRepositoryItem()
		{
			return new RepositoryItemLookUpEditEx();
		}

		public new RepositoryItemLookUpEditEx Properties
		{
			get { return (RepositoryItemLookUpEditEx)base.Properties; }
		}
	}

	public class RepositoryItemLookUpEditEx : RepositoryItemLookUpEdit
	{
		/// <summary>
		/// Gives the display value of a key; set handled when the value given is the answer.
		/// </summary>
		public delegate object GetDisplayValueByKeyValueHandler(object sender, object keyValue, ref bool handled);

		/// <summary>
		/// Asked first for every extended lookup's display values.
		/// </summary>
		public static event GetDisplayValueByKeyValueHandler CustomGetDisplayValueByKeyValue;

		public event EventHandler FindEnter;
		public event EventHandler FindLeave;

		/// <summary>
		/// The null text the owner set before it changed NullText for a while.
		/// </summary>
		public string OriginalNullText { get; set; }

		internal void RaiseFindEnter(object sender)
		{
			FindEnter?.Invoke(this, EventArgs.Empty);
		}

		internal void RaiseFindLeave(object sender)
		{
			FindLeave?.Invoke(this, EventArgs.Empty);
		}

		public override object GetDisplayValueByKeyValue(object keyValue)
		{
			GetDisplayValueByKeyValueHandler handler = CustomGetDisplayValueByKeyValue;
			if (handler != null)
			{
				bool handled = false;
				object displayValue = handler(this, keyValue, ref handled);
				if (handled)
					return displayValue;
			}
			return base.GetDisplayValueByKeyValue(keyValue);
		}

		/// <summary>
		/// A display value given by CustomGetDisplayValueByKeyValue is shown even when the key is
		/// not in the (possibly filtered) list.
		/// </summary>
		public override string GetDisplayText(DevExpress.Utils.FormatInfo format, object editValue)
		{
			GetDisplayValueByKeyValueHandler handler = CustomGetDisplayValueByKeyValue;
			if (handler != null && editValue != null && !(editValue is DBNull))
			{
				bool handled = false;
				object displayValue = handler(this, editValue, ref handled);
				if (handled)
					return displayValue == null ? NullText : (format ?? DisplayFormat).GetDisplayText(displayValue);
			}
			return base.GetDisplayText(format, editValue);
		}

		public override void Assign(RepositoryItem item)
		{
			base.Assign(item);
			RepositoryItemLookUpEditEx other = item as RepositoryItemLookUpEditEx;
			if (other != null)
			{
				OriginalNullText = other.OriginalNullText;
				FindEnter = other.FindEnter;
				FindLeave = other.FindLeave;
			}
		}

		public override BaseEdit CreateEditor()
		{
			return new LookUpEditEx();
		}
	}
}
