using System;
using System.Reflection;
using System.Windows.Forms;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// A part of a destination form (a tab page or a tree node), reached from the form through a
    /// chain of member names.
    /// </summary>
    public class ChildActionDestination : ActionDestination
    {
        private readonly ActionDestination mParent;
        private readonly ChildDestinationTypes mChildType;
        private readonly string[] mMemberNameHeirarchy;

        public ChildActionDestination(ActionDestination parent, string descriptor, ChildDestinationTypes childType, params string[] memberNameHeirarchy)
            : base(parent.DestinationType, descriptor, parent.RequiredModules)
        {
            mParent = parent;
            mChildType = childType;
            mMemberNameHeirarchy = memberNameHeirarchy;
            parent.AddChild(this);
        }

        public ActionDestination Parent { get { return mParent; } }

        public ChildDestinationTypes ChildType { get { return mChildType; } }

        /// <summary>The name of the member that holds the child (the last of the member chain).</summary>
        public string ChildName { get { return mMemberNameHeirarchy[mMemberNameHeirarchy.Length - 1]; } }

        public override bool IsAvailable
        {
            get { return mParent.IsAvailable; }
        }

        /// <summary>Follows the member chain (fields or properties, of any access) from the form.</summary>
        public object GetInstance(Form form)
        {
            object instance = form;
            foreach (string memberName in mMemberNameHeirarchy)
            {
                if (instance == null)
                {
                    break;
                }

                instance = GetMemberValue(instance, memberName);
            }

            return instance;
        }

        /// <summary>Brings the child to the front in the given form: a tab page becomes the selected tab.</summary>
        public void Select(Form form)
        {
            object instance = GetInstance(form);
            if (instance is TabPage page && page.Parent is TabControl tabControl)
            {
                tabControl.SelectedTab = page;
            }
            else if (instance is Control control && control.Parent != null)
            {
                PropertyInfo selected = control.Parent.GetType().GetProperty("SelectedTabPage");
                if (selected != null && selected.PropertyType.IsInstanceOfType(control))
                {
                    selected.SetValue(control.Parent, control, null);
                }
            }
            else if (instance is TreeNode node && node.TreeView != null)
            {
                node.TreeView.SelectedNode = node;
            }
        }

        private static object GetMemberValue(object instance, string memberName)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            for (Type type = instance.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(memberName, flags | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    return field.GetValue(instance);
                }

                PropertyInfo property = type.GetProperty(memberName, flags | BindingFlags.DeclaredOnly);
                if (property != null)
                {
                    return property.GetValue(instance, null);
                }
            }

            return null;
        }
    }
}
