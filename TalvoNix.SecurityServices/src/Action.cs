using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows.Forms;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// A command that an <see cref="IActionConsumer"/> type offers in menus, tool bars, context
    /// menus and ribbons. Actions are registered per consumer type in the
    /// <see cref="ActionRepository"/>, which keeps them sorted by <see cref="Identifier"/>, so an
    /// action compares with another action or with an identifier string.
    /// </summary>
    public class Action : IComparable
    {
        private static IActionAuthorizationManager mActionAuthorizationManager;

        private readonly Type mTypeOfConsumer;
        private readonly string mIdentifier;
        private readonly Action mParent;
        private readonly List<Action> mActions = new List<Action>();
        private readonly InterfaceFlags mAutoInterface;
        private readonly InterfacePriority mMenuPriority;
        private readonly bool mIsSeparator;
        private readonly string mImageName;
        private readonly Keys mShortcutKey;
        private readonly bool mIsRowSpecific;
        private readonly Type mDestinationDialogType;
        private readonly string mMethodName;
        private readonly ModuleFlags[] mRequiredModules;
        private string mCaption;

        /// <summary>Raised (sender = the action) when the caption of any action changes.</summary>
        public static event EventHandler Changed;

        /// <summary>Handlers run by <see cref="Do"/> in place of the consumer's own method.</summary>
        public event ActionEventHandler ExecuteHandler;

        /// <summary>A top-level menu header: the caption menu that attaches to the top of a form.</summary>
        public Action(Type typeOfConsumer, string identifier, string caption, InterfacePriority menuPriority, params ModuleFlags[] requiredModules)
            : this(typeOfConsumer, identifier, null, InterfaceFlags.Menu, menuPriority, caption, Keys.None, null, false, null, null, false, requiredModules)
        {
            mIsParent = true;
        }

        public Action(Type typeOfConsumer, string identifier, Action parent, InterfaceFlags autoInterface, InterfacePriority menuPriority, string caption, string imageName, params ModuleFlags[] requiredModules)
            : this(typeOfConsumer, identifier, parent, autoInterface, menuPriority, caption, Keys.None, imageName, false, null, null, false, requiredModules)
        {
        }

        public Action(Type typeOfConsumer, string identifier, Action parent, InterfaceFlags autoInterface, InterfacePriority menuPriority, string caption, Keys shortcut, string imageName, bool isRowSpecific, Type destinationDialogType, string methodName, params ModuleFlags[] requiredModules)
            : this(typeOfConsumer, identifier, parent, autoInterface, menuPriority, caption, shortcut, imageName, isRowSpecific, destinationDialogType, methodName, false, requiredModules)
        {
        }

        /// <summary>A separator placed under the parent in the given interfaces.</summary>
        public Action(Type typeOfConsumer, Action parent, InterfaceFlags autoInterface, InterfacePriority menuPriority)
            : this(typeOfConsumer, null, parent, autoInterface, menuPriority, null, Keys.None, null, false, null, null, true, new ModuleFlags[0])
        {
        }

        private Action(Type typeOfConsumer, string identifier, Action parent, InterfaceFlags autoInterface, InterfacePriority menuPriority, string caption, Keys shortcut, string imageName, bool isRowSpecific, Type destinationDialogType, string methodName, bool isSeparator, ModuleFlags[] requiredModules)
        {
            mTypeOfConsumer = typeOfConsumer;
            mIsSeparator = isSeparator;
            mParent = parent;
            // A separator has no identifier of its own; each gets a distinct one so that the
            // repository keeps them apart.
            mIdentifier = isSeparator ? "-" + System.Threading.Interlocked.Increment(ref mSeparatorCount) : identifier;
            mAutoInterface = autoInterface;
            mMenuPriority = menuPriority;
            mCaption = caption;
            mShortcutKey = shortcut;
            mImageName = imageName;
            mIsRowSpecific = isRowSpecific;
            mDestinationDialogType = destinationDialogType;
            mMethodName = methodName ?? (isSeparator ? null : "Handle" + identifier);
            mRequiredModules = requiredModules ?? new ModuleFlags[0];
            if (parent != null)
            {
                parent.mActions.Add(this);
            }
        }

        private readonly bool mIsParent;
        private static int mSeparatorCount;

        /// <summary>Sets the manager that restricts and grants actions by role.</summary>
        public static void SetActionAuthorizationManager(IActionAuthorizationManager manager)
        {
            mActionAuthorizationManager = manager;
        }

        public Type TypeOfConsumer { get { return mTypeOfConsumer; } }

        public string Identifier { get { return mIdentifier; } }

        /// <summary>The identifiers of the parent chain and this action, joined by '|'.</summary>
        public string FullIdentifier
        {
            get { return mParent == null ? mIdentifier : mParent.FullIdentifier + "|" + mIdentifier; }
        }

        public Action Parent { get { return mParent; } }

        public string ParentIdentifier { get { return mParent?.Identifier; } }

        /// <summary>The child actions, in registration order.</summary>
        public IList<Action> Actions { get { return mActions.AsReadOnly(); } }

        public bool HasChildren { get { return mActions.Count > 0; } }

        /// <summary>True for a menu header or an action with children: it opens a drop-down and runs nothing.</summary>
        public bool IsParent { get { return mIsParent || HasChildren; } }

        public bool IsSeparator { get { return mIsSeparator; } }

        public InterfaceFlags AutoInterface { get { return mAutoInterface; } }

        public bool IsMenu { get { return (mAutoInterface & InterfaceFlags.Menu) != 0; } }

        public bool IsToolBar { get { return (mAutoInterface & InterfaceFlags.Toolbar) != 0; } }

        public bool IsContextMenu { get { return (mAutoInterface & InterfaceFlags.ContextMenu) != 0; } }

        public InterfacePriority MenuPriority { get { return mMenuPriority; } }

        /// <summary>Fixed position in the parent menu, or -1 to place by <see cref="MenuPriority"/>.</summary>
        public int MenuIndex { get; set; } = -1;

        /// <summary>Fixed position in the tool bar, or -1.</summary>
        public int ToolBarIndex { get; set; } = -1;

        /// <summary>The caption, with '&amp;' marking a mnemonic.</summary>
        public string Caption
        {
            get { return mCaption; }
            set
            {
                if (mCaption != value)
                {
                    mCaption = value;
                    Changed?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>The caption without mnemonic marks ("&amp;&amp;" stands for a plain '&amp;').</summary>
        public string CleanCaption
        {
            get { return mCaption?.Replace("&&", "\u0001").Replace("&", string.Empty).Replace("\u0001", "&"); }
        }

        public string ImageName { get { return mImageName; } }

        public Keys ShortcutKey { get { return mShortcutKey; } }

        public bool IsRowSpecific { get { return mIsRowSpecific; } }

        public Type DestinationDialogType { get { return mDestinationDialogType; } }

        /// <summary>Name of the consumer method that <see cref="Do"/> calls ("Handle" + identifier unless given).</summary>
        public string MethodName { get { return mMethodName; } }

        public ModuleFlags[] RequiredModules { get { return mRequiredModules; } }

        /// <summary>The consumer's default for enabling this action.</summary>
        public bool IsEnabled { get; set; } = true;

        /// <summary>The consumer's default for showing this action.</summary>
        public bool IsVisible { get; set; } = true;

        /// <summary>Whether pending edits are committed before the action runs.</summary>
        public bool IsCommitChangesBeforeExecute { get; set; }

        /// <summary>True when the licence holds every required module.</summary>
        public bool IsAvailable
        {
            get { return SecurityManager.Instance.HasModules(mRequiredModules); }
        }

        /// <summary>Visible when the action is available and the consumer shows it.</summary>
        public bool GetIsVisible(IActionConsumer consumer, ActionEventArgs e)
        {
            return IsAvailable && consumer.IsActionVisible(this, e);
        }

        /// <summary>
        /// Enabled when the action is available, the consumer enables it, role security does not
        /// restrict it (under the optional identifier prefix, e.g. a table name) and the dialog it
        /// leads to is available and not restricted.
        /// </summary>
        public bool GetIsEnabled(IActionConsumer consumer, string identifierPrefix, Type targetType, ActionEventArgs e)
        {
            if (!IsAvailable || !consumer.IsActionEnabled(this, e))
            {
                return false;
            }

            IActionAuthorizationManager manager = mActionAuthorizationManager;
            if (manager != null && manager.IsRestricted(this, identifierPrefix) && !manager.IsGranted(this, identifierPrefix))
            {
                return false;
            }

            ActionDestination destination = ActionDestinationRepository.Instance.GetActionDestination(targetType);
            return destination == null || destination.IsAccessible;
        }

        /// <summary>
        /// Runs the action: the <see cref="ExecuteHandler"/> handlers when any are attached,
        /// otherwise the consumer's method named <see cref="MethodName"/>, with the given arguments
        /// (sender and event arguments).
        /// </summary>
        public void Do(IActionConsumer consumer, object[] arguments)
        {
            ActionEventHandler handler = ExecuteHandler;
            if (handler != null)
            {
                handler(arguments[0], (ActionEventArgs)arguments[1]);
                return;
            }

            MethodInfo method = null;
            for (Type type = consumer.GetType(); method == null && type != null; type = type.BaseType)
            {
                method = type.GetMethod(mMethodName, BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly);
            }

            if (method == null)
            {
                throw new MissingMethodException(consumer.GetType().FullName, mMethodName);
            }

            try
            {
                method.Invoke(method.IsStatic ? null : consumer, arguments);
            }
            catch (TargetInvocationException ex) when (ex.InnerException != null)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
            }
        }

        /// <summary>Compares by identifier with another action or with an identifier string.</summary>
        public int CompareTo(object obj)
        {
            string other = obj is Action action ? action.mIdentifier : obj as string;
            return string.CompareOrdinal(mIdentifier, other);
        }

        public override string ToString()
        {
            return mTypeOfConsumer?.Name + "|" + FullIdentifier;
        }
    }
}
