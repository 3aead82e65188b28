// Stub: replacement for the outside Active Directory object picker dialog. The user types one or
// more names (separated by ';'); each is looked up in the allowed locations: a directory (LDAP
// search by account name in the target computer's or the user's domain) or the local computer
// (WinNT provider). The found objects become SelectedObjects.
using System;
using System.Collections.Generic;
using System.DirectoryServices;
using System.Windows.Forms;

namespace TalvoNix.ActiveDirectoryServices
{
    public class DirectoryObjectPickerDialog
    {
        public bool MultiSelect { get; set; }

        public ObjectTypes AllowedObjectTypes { get; set; }

        /// <summary>
        /// DefaultObjectTypes and DefaultLocations are stored but never read in this stub; in the
        /// Windows object picker they choose which object types and locations start out selected.
        /// </summary>
        public ObjectTypes DefaultObjectTypes { get; set; }

        public Locations AllowedLocations { get; set; }

        public Locations DefaultLocations { get; set; }

        /// <summary>The domain or computer searched; the user's domain when null.</summary>
        public string TargetComputer { get; set; }

        public DirectoryObject[] SelectedObjects { get; private set; } = new DirectoryObject[0];

        public DialogResult ShowDialog(IWin32Window owner)
        {
            // This stub shows a plain form with a single text box in place of the Windows object
            // picker, which lets the user browse and search the directory; a failed lookup keeps
            // the form open with a warning until a match is found or Cancel is pressed.
            using (Form form = new Form())
            using (TextBox names = new TextBox())
            using (Button ok = new Button())
            using (Button cancel = new Button())
            {
                form.Text = "Select " + AllowedObjectTypes;
                form.FormBorderStyle = FormBorderStyle.FixedDialog;
                form.StartPosition = FormStartPosition.CenterParent;
                form.ClientSize = new System.Drawing.Size(360, 80);
                names.SetBounds(10, 10, 340, 20);
                ok.Text = "OK";
                ok.SetBounds(194, 45, 75, 25);
                ok.DialogResult = DialogResult.OK;
                cancel.Text = "Cancel";
                cancel.SetBounds(275, 45, 75, 25);
                cancel.DialogResult = DialogResult.Cancel;
                form.Controls.AddRange(new Control[] { names, ok, cancel });
                form.AcceptButton = ok;
                form.CancelButton = cancel;

                while (form.ShowDialog(owner) == DialogResult.OK)
                {
                    try
                    {
                        SelectedObjects = Find(names.Text);
                        return DialogResult.OK;
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(form, ex.Message, form.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                }

                return DialogResult.Cancel;
            }
        }

        /// <summary>Looks up each ';'-separated name; throws when one is not found.</summary>
        private DirectoryObject[] Find(string text)
        {
            List<DirectoryObject> found = new List<DirectoryObject>();
            foreach (string part in text.Split(';'))
            {
                string name = part.Trim();
                if (name.Length == 0)
                {
                    continue;
                }

                DirectoryObject entry = FindInDirectory(name) ?? FindOnLocalComputer(name);
                if (entry == null)
                {
                    throw new ArgumentException(string.Format("'{0}' was not found.", name));
                }

                found.Add(entry);
                if (!MultiSelect)
                {
                    break;
                }
            }

            return found.ToArray();
        }

        private DirectoryObject FindInDirectory(string name)
        {
            if ((AllowedLocations & ~Locations.LocalComputer) == Locations.None)
            {
                return null;
            }

            // "DOMAIN\name" and "name@domain" name their domain; a bare name is searched in the target.
            string domain = TargetComputer ?? Environment.UserDomainName;
            int slash = name.IndexOf('\\');
            int at = name.IndexOf('@');
            if (slash > -1)
            {
                domain = name.Substring(0, slash);
                name = name.Substring(slash + 1);
            }
            else if (at > -1)
            {
                domain = name.Substring(at + 1);
                name = name.Substring(0, at);
            }

            List<string> classes = new List<string>();
            if ((AllowedObjectTypes & ObjectTypes.Users) != 0)
            {
                classes.Add("(objectCategory=person)");
            }

            if ((AllowedObjectTypes & (ObjectTypes.Groups | ObjectTypes.BuiltInGroups | ObjectTypes.WellKnownPrincipals)) != 0)
            {
                classes.Add("(objectCategory=group)");
            }

            using (DirectoryEntry root = new DirectoryEntry("LDAP://" + domain))
            using (DirectorySearcher searcher = new DirectorySearcher(root))
            {
                searcher.Filter = string.Format("(&(sAMAccountName={0})(|{1}))", name.Replace("\\", "\\5c").Replace("*", "\\2a").Replace("(", "\\28").Replace(")", "\\29"), string.Concat(classes));
                SearchResult result = searcher.FindOne();
                return result == null ? null : new DirectoryObject(name, result.Path);
            }
        }

        private DirectoryObject FindOnLocalComputer(string name)
        {
            if ((AllowedLocations & Locations.LocalComputer) == 0)
            {
                return null;
            }

            string path = string.Format("WinNT://{0}/{1}", Environment.MachineName, name);
            return DirectoryEntry.Exists(path) ? new DirectoryObject(name, path) : null;
        }
    }
}
