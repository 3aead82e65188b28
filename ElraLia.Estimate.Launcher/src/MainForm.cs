/*
 * Builds a launcher window whose fourteen buttons are configured from the
 * LauncherSettings.Instance entries Button1 to Button14. The constructor reads the settings once
 * and passes each entry with non-blank text to PrepareButton, which sets caption, tab stop,
 * enabled state and visibility. Each click handler reads the same singleton again and awaits the
 * matching entry's ExecuteButton. While a launch runs, the clicked button and Exit are disabled,
 * and installer or application entries also minimize the window; a finally block restores all
 * three. Ctrl+W minimizes the form, and a left press on the layout panel is passed to the form's
 * window through the Core.Win32 wrappers.
 */
using ElraLia.Core;
using System;
using System.IO;
using System.IO.Compression;
using System.Windows.Forms;

namespace ElraLia.Estimate.Launcher
{
    public partial class MainForm : Form
    {
        /// <summary>
        /// A failure while loading the settings is reported and leaves settings null, and every
        /// later step copes with that null instead of returning early.
        /// </summary>
        public MainForm()
        {
            // Must come first: it creates tlpMain and the buttons that PrepareButton and the
            // MouseDown subscription below write to, and without it those fields are null.
            InitializeComponent();

            // Starts as null so that a failed load leaves a known value for the null-conditional
            // checks below to test.
            LauncherSettings settings = null;
            try
            {
                // Any exception raised while getting the singleton is handled in the catch below
                // rather than escaping the constructor.
                settings = LauncherSettings.Instance;
            }
            catch(Exception e)
            {
                // Starts from the localized generic text; the outer exception's own message is
                // never shown.
                string message = Localization.MessageUnexpectedError;

                // Only one level of inner exception is appended, on a new line after the generic
                // text; deeper inner exceptions are not walked.
                if(e.InnerException != null)
                {
                    message += Environment.NewLine + e.InnerException.Message;
                }

                // A fresh TopMost form is passed as the owner so the box is placed above other
                // windows while the launcher form itself has not been shown yet.
                MessageBox.Show(new Form() { TopMost = true }, message, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
                // Execution does not stop here: the code below still runs, with settings still
                // null.
                this.Close();
            }

            // settings?.Button1.Text short-circuits the whole chain, so with settings null it
            // yields null and IsNullOrWhiteSpace returns true. An entry whose text is null, empty
            // or only spaces also skips PrepareButton, leaving the button exactly as the designer
            // resources set it.
            if(!string.IsNullOrWhiteSpace(settings?.Button1.Text))
            {
                this.PrepareButton(this.button1, settings.Button1);
            }
               
            // Same test for every slot: a blank caption is the only thing that keeps an entry from
            // being applied, whatever its Type.
            if(!string.IsNullOrWhiteSpace(settings?.Button2.Text))
            {
                this.PrepareButton(this.button2, settings.Button2);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button3.Text))
            {
                this.PrepareButton(this.button3, settings.Button3);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button4.Text))
            {
                this.PrepareButton(this.button4, settings.Button4);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button5.Text))
            {
                this.PrepareButton(this.button5, settings.Button5);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button6.Text))
            {
                this.PrepareButton(this.button6, settings.Button6);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button7.Text))
            {
                // button7 is the last slot in the left column of tlpMain; button8 to button14 fill
                // the right column in the same row order.
                this.PrepareButton(this.button7, settings.Button7);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button8.Text))
            {
                // From here on the entries go to the right-hand column, starting at its top row.
                this.PrepareButton(this.button8, settings.Button8);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button9.Text))
            {
                this.PrepareButton(this.button9, settings.Button9);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button10.Text))
            {
                this.PrepareButton(this.button10, settings.Button10);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button11.Text))
            {
                this.PrepareButton(this.button11, settings.Button11);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button12.Text))
            {
                this.PrepareButton(this.button12, settings.Button12);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button13.Text))
            {
                this.PrepareButton(this.button13, settings.Button13);
            }

            if(!string.IsNullOrWhiteSpace(settings?.Button14.Text))
            {
                this.PrepareButton(this.button14, settings.Button14);
            }

            // Only the panel gets this handler; a press that lands on a button goes to that
            // button, not to Panel_MouseDown.
            this.tlpMain.MouseDown += Panel_MouseDown;
        }

        /// <summary>
        /// Copies one settings entry onto its button. It sets the caption and tab stop, enables the
        /// button only when its target can be used right now, and hides it when the type is Unknown.
        /// The check runs once at startup, so a target created later stays disabled until the next
        /// start.
        /// </summary>
        private void PrepareButton( Button control, LauncherSpec button)
        {
            // TabStop and Text are copied for every entry, including an Unknown one that is hidden
            // at the end.
            control.TabStop = button.TabStop;
            control.Text = button.Text;

            // Each case decides only Enabled; visibility is settled after the switch.
            switch (button.Type)
            {
                case LauncherButtonType.InnoSetup:
                case LauncherButtonType.Application:

                    // The as-cast turns a Target that is null or not a FileInfo into null, so such
                    // an entry is disabled instead of throwing.
                    FileInfo file = button.Target as FileInfo;
                    control.Enabled = file != null && file.Exists;
                    break;
                case LauncherButtonType.Directory:

                    // A new DirectoryInfo built from FullName tests the path as a directory
                    // whatever kind of FileSystemInfo Target is. Unlike the case above, Target
                    // must not be null here, or reading FullName throws.
                    DirectoryInfo directory = new DirectoryInfo( button.Target.FullName );
                    control.Enabled = directory.Exists;
                    break;
                case LauncherButtonType.File:

                    // Also rebuilt from the path, as a FileInfo, so a Target path that names a
                    // directory gives Exists false and the button is disabled.
                    FileInfo fileInfo = new FileInfo(button.Target.FullName);
                    control.Enabled = fileInfo.Exists;
                    break;
                case LauncherButtonType.Browser:

                    // The null check comes first because a missing Url would otherwise throw on
                    // the call. A Uri is accepted only when its original string is well formed, so
                    // a string containing an unescaped space fails.
                    control.Enabled = (button.Url != null) && button.Url.IsWellFormedOriginalString();
                    break;
                case LauncherButtonType.Function:

                    // Only the Unknown function value disables the entry; every other value
                    // enables it.
                    control.Enabled = button.Function != LauncherFunctionType.Unknown;
                    break;
                // Unknown and any type not listed above leave Enabled at its designer value.
                default:
                    break;
            }

            // Visibility is independent of Enabled: a known type whose target is missing stays
            // visible but greyed out, while Unknown is hidden whatever happened above.
            control.Visible = button.Type != LauncherButtonType.Unknown;            
        }

        /// <summary>
        /// Runs the Button1 entry. An async void event handler has no caller to receive its
        /// exceptions, so every failure is caught inside the method.
        /// </summary>
        private async void Button1_Click(object sender, EventArgs e)
        {
            // Captured before any change so the finally block can put the window back; for
            // example, Maximized is Maximized again after an application launch that minimized it.
            System.Windows.Forms.FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                // The designer turns the form's ControlBox off, so the Exit button is the form's
                // own close control, and disabling it keeps the form from being closed through it
                // while the launch is awaited. Other launcher buttons stay enabled, so several
                // launches can be in flight at once.
                this.buttonExit.Enabled = false;

                // The entry is read from the singleton at click time, not kept from startup.
                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button1;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        // Only installer and application entries minimize the window; browser,
                        // directory, file and function entries leave it as it is.
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                // Awaiting keeps the UI thread free while the entry runs; the finally block runs
                // only after this task completes or fails.
                await LauncherSpec.ExecuteButton();
            } 
            catch(CodeSigningException cse)
            {
                // A CodeSigningException is the one failure whose own message reaches the user,
                // under the critical-error caption.
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch 
            { 
                // Every other exception is replaced by the generic localized text, and its details
                // are not shown.
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally 
            {
                // Restored whether or not the window was minimized above, so a minimize the user
                // made during the launch, for example with Ctrl+W, is undone as well.
                this.WindowState = prevWindowState;
                // These lines run only after any error dialog has been closed, since
                // MessageBox.Show blocks until then.
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }            
        }

        /// <summary>
        /// Same flow as Button1_Click, reading the Button2 entry; any change to the launch sequence
        /// has to be repeated in all fourteen handlers.
        /// </summary>
        private async void Button2_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                // Each handler names its own settings property, which is the only thing that ties
                // this button to its entry.
                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button2;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Handler for button3. InitializeComponent binds each button to the handler with the same
        /// number, so a handler reading a different property would launch another slot's target.
        /// </summary>
        private async void Button3_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button3;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button4 counterpart; its sender cast holds because the handler is attached only to a
        /// Button's Click event.
        /// </summary>
        private async void Button4_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button4;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button5 counterpart: the finally block re-enables sender, which is button5 as wired in
        /// InitializeComponent.
        /// </summary>
        private async void Button5_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button5;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button6 counterpart of the same try, catch and finally sequence.
        /// </summary>
        private async void Button6_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button6;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                // As in every handler, an exception thrown by the awaited task resumes in the
                // catch blocks on the UI thread, so the dialogs are shown from there.
                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Runs the Button7 entry, the bottom launcher of the left column.
        /// </summary>
        private async void Button7_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button7;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Runs the Button8 entry, the top launcher of the right column.
        /// </summary>
        private async void Button8_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button8;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button9 counterpart; the minimize switch again covers only the installer and application
        /// types.
        /// </summary>
        private async void Button9_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button9;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button10 counterpart of the shared launch sequence.
        /// </summary>
        private async void Button10_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button10;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button11 counterpart of the shared launch sequence.
        /// </summary>
        private async void Button11_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button11;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button12 counterpart of the shared launch sequence.
        /// </summary>
        private async void Button12_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button12;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Button13 counterpart of the shared launch sequence.
        /// </summary>
        private async void Button13_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button13;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show(new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }

        /// <summary>
        /// Runs the Button14 entry, the last slot of the right column, with the same guards as the
        /// other handlers.
        /// </summary>
        private async void Button14_Click(object sender, EventArgs e)
        {
            FormWindowState prevWindowState = this.WindowState;

            try
            {
                ((Button)sender).Enabled = false;
                this.buttonExit.Enabled = false;

                LauncherSpec LauncherSpec = LauncherSettings.Instance.Button14;
                switch (LauncherSpec.Type)
                {
                    case LauncherButtonType.InnoSetup:
                    case LauncherButtonType.Application:
                        this.WindowState = FormWindowState.Minimized;
                        break;
                }

                await LauncherSpec.ExecuteButton();
            }
            catch (CodeSigningException cse)
            {
                MessageBox.Show( new Form() { TopMost = true }, cse.Message, Localization.CriticalErrorCaption, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            catch
            {
                MessageBox.Show(new Form() { TopMost = true }, Localization.MessageUnexpectedError, Localization.CaptionError, MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            finally
            {
                this.WindowState = prevWindowState;
                this.buttonExit.Enabled = true;
                ((Button)sender).Enabled = true;
            }
        }
        
        /// <summary>
        /// Each click handler disables this button until its own finally block runs. With two
        /// launches in flight, the first one to finish re-enables Exit while the second is still
        /// running.
        /// </summary>
        private void ButtonExit_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Ctrl+W minimizes the window
        /// </summary>
        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Matches only Ctrl+W with no other modifier, so Ctrl+Shift+W gives a different
            // keyData and falls through. Only a Normal or Maximized window is minimized, so when
            // the window is already minimized the key goes to the base handling.
            if ((keyData == (Keys.W | Keys.Control)) &&
                ((this.WindowState == FormWindowState.Normal) || (this.WindowState == FormWindowState.Maximized)))
            {
                this.WindowState = FormWindowState.Minimized;
                // Returning true marks the key as handled, so no control on the form receives it.
                return true;
            }
            else
            {
                return base.ProcessCmdKey(ref msg, keyData);
            }
        }

        /// <summary>
        /// The EventArgs parameter is cast to MouseEventArgs, which holds because the constructor
        /// attaches this method only to tlpMain.MouseDown.
        /// </summary>
        private void Panel_MouseDown(object sender, EventArgs e)
        {
            MouseEventArgs me = (MouseEventArgs)e;
            // Right and middle presses are ignored.
            if (me.Button == MouseButtons.Left)
            {
                // Capture is released first, and the message then goes to the form's own Handle,
                // not the panel's, so the form window is the one that handles the press.
                Core.Win32.ReleaseCapture();
                // Sent with wParam 2 and lParam zero through the Core.Win32 wrapper; SendMessage
                // returns only after the window has processed the message.
                IntPtr intRet = Core.Win32.SendMessage(this.Handle, 0xA1u, new IntPtr(2), IntPtr.Zero);
            }
        }
    }
}
