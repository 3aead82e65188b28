/*
 * Registers a form type and one tab child destination in the process-wide
 * ActionDestinationRepository. It then checks lookup by type, by type name and by the "Form|child"
 * key. It also checks that child destinations stay out of the top-level list. Finally it resolves
 * GetInstance, GetDescription and Select against a live form.
 */
using System.Windows.Forms;
using TalvoNix.SecurityServices;
using Xunit;

namespace TalvoNix.SecurityServices.Tests
{
    public class ActionDestinationRepositoryTests
    {
        /// <summary>
        /// The child identifier "tabpgNotes" matches this field's name. None of these controls has
        /// its Name property set.
        /// </summary>
        private class RecordForm : Form
        {
            public TabControl tabs = new TabControl();
            public TabPage tabpgNotes = new TabPage();
            public TabPage tabpgMain = new TabPage();
            public TextBox txtNote = new TextBox();

            public RecordForm()
            {
                tabs.TabPages.Add(tabpgMain);
                // The notes tab is added second, so the main tab starts as the selected one and
                // Select has a visible effect.
                tabs.TabPages.Add(tabpgNotes);
                tabpgNotes.Controls.Add(txtNote);
                Controls.Add(tabs);
            }
        }

        private class OtherForm : Form { }

        [Fact]
        public void DestinationsAndChildrenAreFoundAndDescribeTheirControls()
        {
            var repository = ActionDestinationRepository.Instance;
            ActionDestination record = repository.Add(typeof(RecordForm), "Record");
            ChildActionDestination notes = repository.Add(record, "Record > Notes", ChildDestinationTypes.Tab, "tabpgNotes");

            Assert.Same(record, repository.GetActionDestination(typeof(RecordForm)));
            // Lookup by string uses the type's simple name.
            Assert.Same(record, repository.GetActionDestination("RecordForm"));
            // A child's key joins the form type name and the child identifier with "|".
            Assert.Same(notes, repository.GetActionDestination("RecordForm|tabpgNotes"));
            Assert.Same(notes, repository.GetChildActionDestination(typeof(RecordForm), "tabpgNotes"));
            // GetActionDestinations lists only top-level destinations.
            Assert.DoesNotContain(notes, repository.GetActionDestinations());

            using (var form = new RecordForm())
            {
                Assert.Same(form.tabpgNotes, notes.GetInstance(form));
                // a control inside the child panel gets the child's descriptor, others the form's
                Assert.Equal("Record > Notes", repository.GetDescription((Control)form.txtNote));
                // The main tab is outside the notes child, so it falls back to the form's
                // description.
                Assert.Equal("Record", repository.GetDescription((Control)form.tabpgMain));
                Assert.Equal("Record", repository.GetDescription((Form)form));

                notes.Select(form);
                Assert.Same(form.tabpgNotes, form.tabs.SelectedTab);
            }

            using (var other = new OtherForm())
            {
                // A form type that was never registered gets an empty description, not null.
                Assert.Equal(string.Empty, repository.GetDescription((Form)other));
            }
        }
    }
}
