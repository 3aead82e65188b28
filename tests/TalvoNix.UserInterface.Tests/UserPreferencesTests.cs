/*
 * Tests UserPreferences storage. It covers the answers saved for a question and boolean settings
 * that are not stored while they equal their default. It also covers saving and loading a form's
 * control values while skipping controls tagged with PreferenceIgnoreTag.
 */
using System.Windows.Forms;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class UserPreferencesTests
	{
		public UserPreferencesTests()
		{
			TestEnvironment.Start();
		}

		[Fact]
		public void AnswersAreKeptUntilCleared()
		{
			UserPreferences.SaveUserResponse("TestQuestion", true, false);
			Assert.Equal(new[] { true, false }, UserPreferences.GetUserResponse("TestQuestion"));
			UserPreferences.ClearUserResponse("TestQuestion");
			Assert.Empty(UserPreferences.GetUserResponse("TestQuestion"));
		}

		[Fact]
		public void ASettingLeftAtItsDefaultFollowsTheDefault()
		{
			// Saving true when the default is true stores nothing, so the setting reads as null
			// and IsCheckedByDefault returns the default passed in (false here).
			UserPreferences.SaveBooleanSetting(true, "TestSetting", true);
			Assert.Null(UserPreferences.GetUserPreference("TestSetting"));
			Assert.False(UserPreferences.IsCheckedByDefault("TestSetting", false));
			// False differs from the default true, so it is stored and wins over the true passed
			// to IsCheckedByDefault.
			UserPreferences.SaveBooleanSetting(false, "TestSetting", true);
			Assert.False(UserPreferences.IsCheckedByDefault("TestSetting", true));
		}

		[Fact]
		public void FormValuesComeBackExceptForIgnoredControls()
		{
			using (Form form = new Form { Name = "TestForm" })
			{
				CheckBox check = new CheckBox { Name = "chkOption", Checked = true };
				TextBox ignored = new TextBox { Name = "txtIgnored", Text = "kept out", Tag = UserPreferences.PreferenceIgnoreTag };
				form.Controls.Add(check);
				form.Controls.Add(ignored);
				UserPreferences.SavePreferences(form.Name, form);
				check.Checked = false;
				ignored.Text = "changed";
				// Loading restores the checkbox to true but leaves the ignored text box with the
				// text set after saving.
				UserPreferences.LoadPreferences(form.Name, form);
				Assert.True(check.Checked);
				Assert.Equal("changed", ignored.Text);
			}
		}
	}
}
