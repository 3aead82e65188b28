using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Shows errors, messages and validation results to the user, and logs unexpected exceptions.
	/// Messages may be accumulated and shown together later.
	/// </summary>
	public class ErrorHandler
	{
		public const string BidBuildMessageCaption = "BidBuild";

		private static readonly ErrorHandler sInstance = new ErrorHandler();

		private class AccumulatedMessage
		{
			public string Title;
			public string Message;
			public Func<string> Details;
		}

		private readonly List<AccumulatedMessage> mAccumulated = new List<AccumulatedMessage>();
		private readonly HashSet<string> mAccumulatedKeys = new HashSet<string>();

		public static ErrorHandler Instance
		{
			get { return sInstance; }
		}

		/// <summary>
		/// True once an error has been shown, so a caller can tell whether the user already saw one.
		/// </summary>
		public bool HasInvokedErrors { get; private set; }

		public void ShowError(string message)
		{
			ShowError(UIContent.Error, message, null);
		}

		public void ShowError(string message, string details)
		{
			ShowError(UIContent.Error, message, details);
		}

		public void ShowError(string title, string message, string details)
		{
			HasInvokedErrors = true;
			Show(title, message, details, MessageBoxIcon.Error);
		}

		public void ShowMessage(string message)
		{
			Show(UIContent.Attention, message, null, MessageBoxIcon.Information);
		}

		public void ShowValidationError(ValidationResult result)
		{
			ShowAttentionValidationError(UIContent.Attention, null, result);
		}

		public void ShowAttentionValidationError(string title, string message, ValidationResult result)
		{
			string text = string.IsNullOrEmpty(message) ? result.ErrorMessage : message + Environment.NewLine + Environment.NewLine + result.ErrorMessage;
			Show(title, text, null, MessageBoxIcon.Warning);
		}

		/// <summary>
		/// Logs the exception and shows its message with the inner exception as details.
		/// </summary>
		public void HandleException(Exception ex)
		{
			LogManager.Log(ex);
			ShowError(UIContent.Error, ex.Message, ex.InnerException?.Message);
		}

		public static void HandleExceptionStatic(Exception ex)
		{
			Instance.HandleException(ex);
		}

		/// <summary>
		/// Keeps a message to be shown by ShowAccumulatedMessages; a message with a key is kept once
		/// until the messages are shown.
		/// </summary>
		public void AccumulateMessage(string key, string title, string message, Func<string> details)
		{
			if (key != null && !mAccumulatedKeys.Add(key))
				return;
			mAccumulated.Add(new AccumulatedMessage { Title = title, Message = message, Details = details });
		}

		public void ShowAccumulatedMessages()
		{
			AccumulatedMessage[] messages = mAccumulated.ToArray();
			mAccumulated.Clear();
			mAccumulatedKeys.Clear();
			foreach (AccumulatedMessage message in messages)
			{
				Show(message.Title, message.Message, message.Details?.Invoke(), MessageBoxIcon.Information);
			}
		}

		private static void Show(string title, string message, string details, MessageBoxIcon icon)
		{
			StringBuilder text = new StringBuilder(message ?? string.Empty);
			if (!string.IsNullOrEmpty(details))
				text.Append(Environment.NewLine).Append(Environment.NewLine).Append(details);
			MessageBox.Show(GuiThreadInvoker.ActiveMainDialog, text.ToString(), title, MessageBoxButtons.OK, icon);
		}
	}
}
