using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Windows.Forms;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// Repository containing ActionDestination objects.
    /// </summary>
    public class ActionDestinationRepository
    {
        //--------------------------------------------------------------------------------------------
        // Singleton Instance
        //--------------------------------------------------------------------------------------------

        // declare the one and only instance of this class.
        private static ActionDestinationRepository mInstance = new ActionDestinationRepository();

        /// <summary>
        /// Gets the one and only instance of this class.
        /// </summary>
        public static ActionDestinationRepository Instance { get { return mInstance; } }

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionDestinationRepository"/> class.
        /// </summary>
        private ActionDestinationRepository()
        {
        }

        /// <summary>
        /// Used to find the <see cref="ActionDestination"/> object by using the destination type name as a string identifier.
        /// </summary>
        private Dictionary<string, ActionDestination> mActionDestinationsById = new Dictionary<string, ActionDestination>();
        /// <summary>
        /// Keyed by destination type; only top-level destinations go here, so child panels are
        /// reachable only through the string-keyed map or their parent.
        /// </summary>
        private Dictionary<Type, ActionDestination> mActionDestinations = new Dictionary<Type, ActionDestination>();

        /// <summary>
        /// Adds the specified destination type to this collection action.
        /// </summary>
        /// <param name="destinationType">Type of the destination.</param>
        /// <param name="descriptor">The descriptor.</param>
        /// <param name="requiredModules">The required modules.</param>
        /// <returns>the added action-destination object</returns>
        public ActionDestination Add(Type destinationType, string descriptor, params ModuleFlags[] requiredModules)
        {
            ActionDestination destination = new ActionDestination(destinationType, descriptor, requiredModules);
            mActionDestinations.Add(destinationType, destination);
            // Registers under the short type name, so two destination types with the same name in
            // different namespaces throw ArgumentException here, after the type map has already
            // taken the entry.
            mActionDestinationsById.Add(destinationType.Name, destination);
            return destination;
        }

        /// <summary>
        /// Child destinations are registered only by the key "ParentTypeName|ChildName", never by
        /// type, so GetActionDestinations and the type lookups do not return them.
        /// </summary>
        public ChildActionDestination Add(ActionDestination parent, string descriptor, ChildDestinationTypes childType, params string[] memberNameHeirarchy)
        {
            ChildActionDestination child = new ChildActionDestination(parent, descriptor, childType, memberNameHeirarchy);
            // Register by full name child descriptor.
            mActionDestinationsById.Add(string.Format("{0}|{1}", parent.DestinationType.Name, child.ChildName), child);
            return child;
        }

        public IEnumerable<ActionDestination> GetActionDestinations()
        {
            // Filters lazily on IsAvailable, so availability is evaluated each time the result is
            // enumerated rather than once at this call.
            return mActionDestinations.Values.Where(destination => destination.IsAvailable);
        }

        /// <summary>
        /// Gets the <see cref="ActionDestination"/> from a string identifier.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>the <see cref="ActionDestination"/> for the specified identifier, otherwise null if no destination exists</returns>
        public ActionDestination GetActionDestination(string identifier)
        {
            ActionDestination destination = null;
            if (identifier != null)
            {
                // TryGetValue leaves destination null when the identifier is unknown, so callers
                // get null rather than an exception.
                mActionDestinationsById.TryGetValue(identifier, out destination);
            }

            return destination;
        }

        /// <summary>
        /// Gets the <see cref="ActionDestination"/> from a destination type.
        /// </summary>
        /// <param name="destinationType">Type of the destination.</param>
        /// <returns>the <see cref="ActionDestination"/> for the specified type, otherwise null if no destination exists</returns>
        public ActionDestination GetActionDestination(Type destinationType)
        {
            ActionDestination destination = null;
            if (destinationType != null)
            {
                mActionDestinations.TryGetValue(destinationType, out destination);
            }

            return destination;
        }

        /// <summary>
        /// Gets the <see cref="ChildActionDestination"/> from a parent destination type and a child name.
        /// </summary>
        /// <param name="parentDestinationType">Type of the parent destination.</param>
        /// <param name="childName">Name of the child.</param>
        /// <returns>the <see cref="ChildActionDestination"/> for the specified child, otherwise null if no destination exists</returns>
        public ChildActionDestination GetChildActionDestination(Type parentDestinationType, string childName)
        {
            ChildActionDestination destination = null;
            if (childName != null)
            {
                // A null parent type returns null through GetActionDestination, so no separate
                // null check is needed here.
                ActionDestination parentDestination = GetActionDestination(parentDestinationType);
                if (parentDestination != null)
                {
                    // Lookup goes through the parent's own child collection, not the string-keyed
                    // map, so it depends on the child having been attached to that parent.
                    destination = parentDestination.GetChild(childName);
                }
            }

            return destination;
        }

        public string GetDescription(Form destinationInstance)
        {
            string result = string.Empty;
            // Matching uses the exact runtime type; a form subclass of a registered type does not
            // inherit its descriptor.
            if ((destinationInstance != null) && mActionDestinations.ContainsKey(destinationInstance.GetType()))
            {
                result = mActionDestinations[destinationInstance.GetType()].Descriptor;
            }

            // An unregistered form or a registered one with an empty descriptor both log a warning
            // with the current stack trace and yield an empty string.
            if (result == string.Empty)
            {
                LogManager.Log(
                    Level.Warning,
                    "ActionDestinationRepository could not find a description for '{0}'.\n{1}",
                    destinationInstance,
                    new StackTrace().ToString());
            }

            return result;
        }

        public string GetDescription(Control destinationInstance)
        {
            string result = string.Empty;
            if (destinationInstance != null)
            {
                Form form = destinationInstance.FindForm();
                if (form != null)
                {
                    ActionDestination destination = GetActionDestination(form.GetType());
                    if (destination != null)
                    {
                        // Children are tried in collection order and the first child whose
                        // instance is the control or one of its ancestors wins; the form
                        // descriptor is used only when none match.
                        foreach (ChildActionDestination child in destination.Children)
                        {
                            object childInstance = child.GetInstance(form);
                            // Walks up from the control through its parents, so a control nested
                            // deep inside a registered panel still resolves to that panel's
                            // descriptor.
                            for (Control control = destinationInstance;
                                 (control != null) && (result == string.Empty);
                                 control = control.Parent)
                            {
                                if (control == childInstance)
                                {
                                    result = child.Descriptor;
                                }
                            }

                            if (result != string.Empty)
                            {
                                break;
                            }
                        }

                        // Falls back to the form's own descriptor when no child panel contains the
                        // control.
                        if (result == string.Empty)
                        {
                            result = destination.Descriptor;
                        }
                    }
                }
            }

            if (result == string.Empty)
            {
                LogManager.Log(
                    Level.Warning,
                    "ActionDestinationRepository could not find a description for '{0}'.\n{1}",
                    destinationInstance,
                    new StackTrace().ToString());
            }

            return result;
        }
    }
}
