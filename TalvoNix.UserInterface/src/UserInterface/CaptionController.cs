using System;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace TalvoNix.UserInterface
{
	/// <summary>
	/// Gives a value for a caption; null keeps the caption proposed.
	/// </summary>
	public delegate string CustomizeCaptionEventHandler(CaptionController controller, Form form, string proposedCaption);

	/// <summary>
	/// A window that has a caption controller.
	/// </summary>
	public interface ICaptionController
	{
		CaptionController CaptionController { get; }
	}

	/// <summary>
	/// Sets the caption of its Form when the window loads (and on RefreshFormCaption): the
	/// window's default caption, then what the CustomizeFormCaption handlers make of it. The
	/// caption of the window's tab (TabCaption) is made the same way through
	/// CustomizeTabCaption.
	/// </summary>
	public class CaptionController : Component
	{
		private Form mForm;

		public event CustomizeCaptionEventHandler CustomizeFormCaption;
		public event CustomizeCaptionEventHandler CustomizeTabCaption;

		public CaptionController()
		{
		}

		public CaptionController(IContainer container)
		{
			container.Add(this);
		}

		public Form Form
		{
			get { return mForm; }
			set
			{
				if (mForm != null)
					mForm.Load -= HandleFormLoad;
				mForm = value;
				if (mForm != null)
					mForm.Load += HandleFormLoad;
			}
		}

		/// <summary>
		/// The caption of the window's tab, as last made by RefreshFormCaption.
		/// </summary>
		public string TabCaption { get; private set; }

		private void HandleFormLoad(object sender, EventArgs e)
		{
			RefreshFormCaption();
		}

		public void RefreshFormCaption()
		{
			if (mForm == null)
				return;
			string proposed = string.IsNullOrEmpty(mForm.Text) ? GetFormCaption(mForm.GetType()) : mForm.Text;
			mForm.Text = Customize(CustomizeFormCaption, proposed);
			TabCaption = Customize(CustomizeTabCaption, mForm.Text);
		}

		private string Customize(CustomizeCaptionEventHandler handlers, string proposed)
		{
			if (handlers == null)
				return proposed;
			string caption = proposed;
			foreach (CustomizeCaptionEventHandler handler in handlers.GetInvocationList())
				caption = handler(this, mForm, caption) ?? caption;
			return caption;
		}

		/// <summary>
		/// The default caption of a dialog type: from DefaultFormCaptions, else its type name
		/// written as words ("JobRegisterDialog" gives "Job Register").
		/// </summary>
		public static string GetFormCaption(Type dialogType)
		{
			string caption = DefaultFormCaptions.ResourceManager.GetString(dialogType.Name, DefaultFormCaptions.Culture);
			if (!string.IsNullOrEmpty(caption))
				return caption;
			string name = Regex.Replace(dialogType.Name, "(Dialog|Form)$", string.Empty);
			return Regex.Replace(name, "(?<=[a-z0-9])(?=[A-Z])", " ");
		}

		/// <summary>
		/// Adds the job to a caption as the user chose in the options (UserPreferenceTitleBars):
		/// its code, its description, or both ("Caption - CODE - Description").
		/// </summary>
		public static string AddJobInfoToCaption(string caption, string jobCode, string jobDescription)
		{
			byte[] setting = UserPreferences.GetBinaryUserPreference(UserPreferences.UserPreferenceTitleBars);
			UserPreferences.FormCaptions captions = setting != null && setting.Length > 0 ? (UserPreferences.FormCaptions)setting[0] : UserPreferences.FormCaptions.CodeOnly;
			string jobInfo;
			switch (captions)
			{
				case UserPreferences.FormCaptions.DescriptionOnly:
					jobInfo = jobDescription;
					break;
				case UserPreferences.FormCaptions.CodeAndDescription:
					jobInfo = string.IsNullOrEmpty(jobDescription) ? jobCode : jobCode + " - " + jobDescription;
					break;
				default:
					jobInfo = jobCode;
					break;
			}
			return string.IsNullOrEmpty(jobInfo) ? caption : caption + " - " + jobInfo;
		}
	}
}
