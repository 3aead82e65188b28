/*
 * Checks three user-interface rules. A controller derived from DisposableBaseController disposes
 * and clears only the fields it owns. Job code and description are added to a caption as the saved
 * title-bar preference says. A yes/no confirmation form builds its buttons from its options. Each
 * test first calls TestEnvironment.Start, so preferences go to the temp folder and numbers use
 * en-US formats.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace TalvoNix.UserInterface.Tests
{
	public class ControllerRuleTests
	{
		public ControllerRuleTests()
		{
			TestEnvironment.Start();
		}

		private class Owned : IDisposable
		{
			public bool Disposed;
			public void Dispose() { Disposed = true; }
		}

		private class Controller : DisposableBaseController
		{
			/// <summary>
			/// Has no attribute, so the test expects Dispose to dispose this object and null the
			/// field.
			/// </summary>
			public Owned mOwned = new Owned();
			/// <summary>
			/// NonDisposable alone: the test expects the object to stay undisposed and the field to
			/// keep the same instance.
			/// </summary>
			[NonDisposable]
			public Owned mShared = new Owned();
			/// <summary>
			/// SetToNull leaves the object undisposed but has Dispose clear the field, as the
			/// asserts on mParent show.
			/// </summary>
			[NonDisposable(SetToNull = true)]
			public Owned mParent = new Owned();
		}

		[Fact]
		public void DisposingAControllerReleasesOnlyWhatItOwns()
		{
			Controller controller = new Controller();
			// The objects are copied out first because Dispose nulls some fields, and the objects
			// are still needed to check Disposed afterwards.
			Owned owned = controller.mOwned, shared = controller.mShared, parent = controller.mParent;
			controller.Dispose();

			Assert.True(owned.Disposed);
			Assert.Null(controller.mOwned);
			Assert.False(shared.Disposed);
			Assert.Same(shared, controller.mShared);
			Assert.False(parent.Disposed);
			Assert.Null(controller.mParent);
			Assert.True(controller.IsHDDisposed);
		}

		[Theory]
		[InlineData(UserInterface.UserPreferences.FormCaptions.CodeOnly, "Cost Items - J100")]
		[InlineData(UserInterface.UserPreferences.FormCaptions.DescriptionOnly, "Cost Items - Main Street")]
		[InlineData(UserInterface.UserPreferences.FormCaptions.CodeAndDescription, "Cost Items - J100 - Main Street")]
		public void JobInfoInCaptionsFollowsTheTitleBarOption(UserPreferences.FormCaptions captions, string expected)
		{
			// The preference is stored as one byte holding the enum value. For example, CodeOnly
			// with J100 gives "Cost Items - J100".
			UserPreferences.SaveBinaryUserPreference(UserPreferences.UserPreferenceTitleBars, new[] { (byte)captions });
			Assert.Equal(expected, CaptionController.AddJobInfoToCaption("Cost Items", "J100", "Main Street"));
		}

		[Fact]
		public void ConfirmationShowsTheButtonsItsOptionsName()
		{
			using (HDYesNoForm form = new HDYesNoForm(ConfirmationOptions.YesRemember | ConfirmationOptions.CanCancel, ConfirmationCode.UpgradeJob, "Upgrade?"))
			{
				// The buttons sit in the form's single FlowLayoutPanel, and each Tag holds the
				// ConfirmationCode the button returns. With YesRemember|CanCancel, the expected
				// order is Cancel, then UpgradeJob.
				Button[] buttons = form.Controls.OfType<FlowLayoutPanel>().Single().Controls.OfType<Button>().ToArray();
				Assert.Equal(new[] { ConfirmationCode.Cancel, ConfirmationCode.UpgradeJob }, buttons.Select(b => (ConfirmationCode)b.Tag).ToArray());
				Assert.Same(buttons[1], form.AcceptButton);
				Assert.Same(buttons[0], form.CancelButton);

				// PerformClick does nothing on a button that cannot be selected, so the form is
				// shown first; the click then sets ConfirmationResult to the button's code.
				form.Show();
				buttons[1].PerformClick();
				Assert.Equal(ConfirmationCode.UpgradeJob, form.ConfirmationResult.mCode);
			}
		}
	}
}
