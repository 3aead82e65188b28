using System;
using System.Collections.Generic;
using System.Text;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// The errors found while validating entries: each error names the column (when there is one),
	/// the object and caption it belongs to, and the message shown to the user.
	/// </summary>
	public class ValidationResult
	{
		public class ValidationError
		{
			public string ColumnName;
			public string ObjectName;
			public string Caption;
			public string Message;
		}

		private readonly List<ValidationError> mErrors = new List<ValidationError>();

		public IList<ValidationError> Errors
		{
			get { return mErrors; }
		}

		public bool ContainsErrors
		{
			get { return mErrors.Count > 0; }
		}

		public void AddError(string message)
		{
			AddError(null, null, null, message);
		}

		public void AddError(string columnName, string message)
		{
			AddError(columnName, null, null, message);
		}

		public void AddError(string columnName, string caption, string message)
		{
			AddError(columnName, null, caption, message);
		}

		public void AddError(string columnName, string objectName, string caption, string message)
		{
			mErrors.Add(new ValidationError { ColumnName = columnName, ObjectName = objectName, Caption = caption, Message = message });
		}

		public void ClearErrors()
		{
			mErrors.Clear();
		}

		/// <summary>
		/// One line per error, "Caption: message" where the error has a caption.
		/// </summary>
		public string ErrorMessage
		{
			get
			{
				StringBuilder text = new StringBuilder();
				foreach (ValidationError error in mErrors)
				{
					if (text.Length > 0)
						text.Append(Environment.NewLine);
					if (!string.IsNullOrEmpty(error.Caption))
						text.Append(error.Caption).Append(": ");
					text.Append(error.Message);
				}
				return text.ToString();
			}
		}
	}
}
