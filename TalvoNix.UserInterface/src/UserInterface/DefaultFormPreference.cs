using System;

namespace TalvoNix.UserInterface
{
	/// <summary>The window a job opens with.</summary>
	public enum DefaultForm
	{
		CostItemRegister,
		PayItemRegister,
		JobProperties
	}

	/// <summary>
	/// The user's choice of the window a job opens with (kept in the user preferences), and
	/// the choices offered in the options.
	/// </summary>
	public static class DefaultFormPreference
	{
		private const string PreferenceName = "DefaultForm";

		/// <summary>One choice: the window and its name as shown to the user.</summary>
		public class DefaultFormInfo
		{
			public DefaultFormInfo(DefaultForm id, string displayName)
			{
				Id = id;
				DisplayName = displayName;
			}

			public DefaultForm Id { get; }
			public string DisplayName { get; }

			public override string ToString()
			{
				return DisplayName;
			}
		}

		/// <summary>The window a job opens with while the user has chosen none.</summary>
		public static DefaultForm InitialDefaultForm
		{
			get { return DefaultForm.CostItemRegister; }
		}

		public static DefaultFormInfo[] DefaultFormOptions
		{
			get
			{
				return new[]
				{
					new DefaultFormInfo(DefaultForm.CostItemRegister, DefaultFormCaptions.ResourceManager.GetString("CostItemRegisterDialog", DefaultFormCaptions.Culture)),
					new DefaultFormInfo(DefaultForm.PayItemRegister, DefaultFormCaptions.PayItemDialog),
					new DefaultFormInfo(DefaultForm.JobProperties, DefaultFormCaptions.JobPropertiesDialog)
				};
			}
		}

		public static DefaultForm GetDefaultForm()
		{
			DefaultForm form;
			string saved = UserPreferences.GetUserPreference(PreferenceName);
			return Enum.TryParse(saved, out form) && Enum.IsDefined(typeof(DefaultForm), form) ? form : InitialDefaultForm;
		}

		public static void SetDefaultForm(DefaultForm form)
		{
			UserPreferences.SaveUserPreference(PreferenceName, form.ToString());
		}
	}
}
