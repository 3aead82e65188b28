using System;
using System.Collections.Generic;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// A form that actions lead to, with a readable descriptor and the modules it requires.
    /// Its child destinations (tabs, tree nodes) attach themselves to <see cref="Children"/>.
    /// </summary>
    public class ActionDestination
    {
        private static IActionAuthorizationManager mActionAuthorizationManager;

        private readonly Type mDestinationType;
        private readonly string mDescriptor;
        private readonly ModuleFlags[] mRequiredModules;
        private readonly List<ChildActionDestination> mChildren = new List<ChildActionDestination>();

        public ActionDestination(Type destinationType, string descriptor, params ModuleFlags[] requiredModules)
        {
            mDestinationType = destinationType;
            mDescriptor = descriptor;
            mRequiredModules = requiredModules ?? new ModuleFlags[0];
        }

        /// <summary>Sets the manager that restricts and grants destinations by role.</summary>
        public static void SetActionAuthorizationManager(IActionAuthorizationManager manager)
        {
            mActionAuthorizationManager = manager;
        }

        public Type DestinationType { get { return mDestinationType; } }

        public string Descriptor { get { return mDescriptor; } }

        public ModuleFlags[] RequiredModules { get { return mRequiredModules; } }

        public IEnumerable<ChildActionDestination> Children { get { return mChildren; } }

        /// <summary>True when the licence holds every required module.</summary>
        public virtual bool IsAvailable
        {
            get { return SecurityManager.Instance.HasModules(mRequiredModules); }
        }

        /// <summary>Available, and not restricted by role security unless granted.</summary>
        public bool IsAccessible
        {
            get
            {
                IActionAuthorizationManager manager = mActionAuthorizationManager;
                return IsAvailable && (manager == null || !manager.IsRestricted(this) || manager.IsGranted(this));
            }
        }

        public ChildActionDestination GetChild(string childName)
        {
            foreach (ChildActionDestination child in mChildren)
            {
                if (child.ChildName == childName)
                {
                    return child;
                }
            }

            return null;
        }

        internal void AddChild(ChildActionDestination child)
        {
            mChildren.Add(child);
        }
    }
}
