using System;
using System.Collections;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Linq;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.SecurityServices
{
    /// <summary>
    /// Repository containing the actions that a form is allowed to consume.
    /// </summary>
    /// <seealso cref="TalvoNix.SecurityServices.ISecureForm"/>
    public class ActionRepository
    {
        //--------------------------------------------------------------------------------------------
        // Singleton Instance
        //--------------------------------------------------------------------------------------------

        // declare the one and only instance of this class.
        private static readonly ActionRepository mInstance = new ActionRepository();

        // name of the interface that every action consumer implements.
        private static readonly string mActionConsumerInterfaceName = typeof(IActionConsumer).Name;

        /// <summary>
        /// Gets the one and only instance of this class.
        /// </summary>
        public static ActionRepository Instance { get { return mInstance; } }

        // Initializes a new instance of the <see cref="ActionRepository"/> class
        private ActionRepository()
        {
        }

        /// <summary>Collection of actions for each form type</summary>
        public Hashtable mActionsByType = new Hashtable();
        /// <summary>
        /// Per consumer type, holds the non-separator actions kept sorted so BinarySearch works by
        /// comparing an Action or an identifier string; mActionsByType keeps insertion order and
        /// also holds separators.
        /// </summary>
        private readonly Hashtable mSortedActionsByType = new Hashtable();
        /// <summary>
        /// Keyed by "TypeName|Identifier" using the short type name, giving a lookup that does not
        /// walk base types.
        /// </summary>
        private readonly Dictionary<string, Action> mActionsByTypeNameAndActionIdentifier = new Dictionary<string, Action>();

        /// <summary>
        /// Adds the specified form type to this collection action.  Used for building the
        /// caption menu that attaches to the top of a form.
        /// </summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="menuPriority">The menu priority.</param>
        /// <param name="requiredModules">The required modules.</param>
        /// <returns>the added action object</returns>
        public Action Add(
            Type typeOfConsumer,
            string identifier,
            string caption,
            InterfacePriority menuPriority,
            params ModuleFlags[] requiredModules)
        {
            return AddAction(new Action(typeOfConsumer, identifier, caption, menuPriority, requiredModules));
        }

        /// <summary>Adds the specified form type to this collection action.</summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="autoInterface">The indicators.</param>
        /// <param name="menuPriority">The menu priority.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="imageName">The image name.</param>
        /// <param name="requiredModules">The required modules.</param>
        /// <returns>the added action object</returns>
        public Action Add(
            Type typeOfConsumer,
            string identifier,
            Action parent,
            InterfaceFlags autoInterface,
            InterfacePriority menuPriority,
            string caption,
            string imageName,
            params ModuleFlags[] requiredModules)
        {
            return AddAction(new Action(typeOfConsumer, identifier, parent, autoInterface, menuPriority, caption, imageName, requiredModules));
        }

        /// <summary>Adds the specified form type to this collection action.</summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <param name="identifier">The identifier.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="autoInterface">The indicators.</param>
        /// <param name="menuPriority">The menu priority.</param>
        /// <param name="caption">The caption.</param>
        /// <param name="imageName">The image name.</param>
        /// <param name="requiredModules">The required modules.</param>
        /// <returns>the added action object</returns>
        public Action Add(
            Type typeOfConsumer,
            string identifier,
            Action parent,
            InterfaceFlags autoInterface,
            InterfacePriority menuPriority,
            string caption,
            Keys shortcut,
            string imageName,
            bool isRowSpecific,
            Type destinationDialogType,
            string methodName,
            params ModuleFlags[] requiredModules)
        {
            return AddAction(new Action(
                typeOfConsumer,
                identifier,
                parent,
                autoInterface,
                menuPriority,
                caption,
                shortcut,
                imageName,
                isRowSpecific,
                destinationDialogType,
                methodName,
                requiredModules));
        }

        /// <summary>Adds the specified form type to this collection action.</summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <param name="parent">The parent.</param>
        /// <param name="autoInterface">The indicators.</param>
        /// <param name="menuPriority">The menu priority.</param>
        /// <returns>the added action object</returns>
        public Action Add(Type typeOfConsumer, Action parent, InterfaceFlags autoInterface, InterfacePriority menuPriority)
        {
            return AddAction(new Action(typeOfConsumer, parent, autoInterface, menuPriority));
        }

        /// <summary>Adds an action to this collection action.  This is an optimized function that
        /// keeps the SortedActionsByType collection in sorted order.</summary>
        /// <param name="action">The action.</param>
        /// <returns>the added action object</returns>
        private Action AddAction(Action action)
        {
            // Both per-type lists are created together, so a missing unsorted list always means
            // the sorted one is missing too.
            ArrayList actions = (ArrayList)mActionsByType[action.TypeOfConsumer];
            ArrayList sortedActions = (ArrayList)mSortedActionsByType[action.TypeOfConsumer];
            if (actions == null)
            {
                actions = new ArrayList();
                mActionsByType.Add(action.TypeOfConsumer, actions);
                sortedActions = new ArrayList();
                mSortedActionsByType.Add(action.TypeOfConsumer, sortedActions);
            }

            // The search runs against the sorted list, which never contains separators; a
            // separator therefore gets a negative index and is always appended to the unsorted
            // list.
            int index = sortedActions.BinarySearch(action);
            if (index < 0)
            {
                // An action that matches an existing sorted entry is dropped from both lists, yet
                // is still returned and may still enter the keyed map below.
                actions.Add(action);
                if (!action.IsSeparator)
                {
                    // ~index is the insertion point BinarySearch reports, e.g. -3 becomes 2, which
                    // keeps the list sorted without a full re-sort.
                    sortedActions.Insert(~index, action);
                }
            }

            string key = string.Format("{0}|{1}", action.TypeOfConsumer.Name, action.Identifier);
            // The first action registered under a key wins; later duplicates never replace it in
            // this map.
            if (!mActionsByTypeNameAndActionIdentifier.ContainsKey(key))
            {
                mActionsByTypeNameAndActionIdentifier[key] = action;
            }

            return action;
        }

        public Action Remove(Type typeOfConsumer, string identifier)
        {
            // Lookup walks base types, so the action removed may belong to a base consumer type
            // rather than typeOfConsumer itself.
            Action action = GetAction(typeOfConsumer, identifier);
            if (action != null)
            {
                RemoveAction(action);
            }

            return action;
        }

        private void RemoveAction(Action action)
        {
            ArrayList actions = (ArrayList)mActionsByType[action.TypeOfConsumer];
            ArrayList sortedActions = (ArrayList)mSortedActionsByType[action.TypeOfConsumer];
            // A separator is never in the sorted list, so this search never finds it and a
            // separator stays in the unsorted list.
            int index = sortedActions.BinarySearch(action);
            if (index >= 0)
            {
                actions.Remove(action);
                if (!action.IsSeparator)
                {
                    sortedActions.Remove(action);
                }
            }

            // The key is rebuilt from the action's own consumer type, which may be a base type
            // found by GetAction rather than the type passed to Remove.
            string key = string.Format("{0}|{1}", action.TypeOfConsumer.Name, action.Identifier);
            if (mActionsByTypeNameAndActionIdentifier.ContainsKey(key))
            {
                mActionsByTypeNameAndActionIdentifier.Remove(key);
            }
        }

        /// <summary>
        /// Gets the specified action.
        /// </summary>
        /// <param name="consumerTypeName">Name of the consumer type.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        /// the Action with the specified identifier, or null if none exists
        /// </returns>
        public Action GetAction(string consumerTypeName, string identifier)
        {
            Action action;
            // With a null identifier this builds "TypeName|", which only matches an action
            // registered with a null or empty identifier.
            string key = string.Format("{0}|{1}", consumerTypeName, identifier);
            mActionsByTypeNameAndActionIdentifier.TryGetValue(key, out action);
            // An unavailable action is still returned; it is only logged, so callers must check
            // IsAvailable themselves.
            if (action?.IsAvailable == false)
            {
                string message = "GetAction('" + consumerTypeName + ", '" + identifier + "') returned an Action where IsAvailable = false.";
                LogManager.Log(Level.Low, message);
            }

            return action;
        }

        /// <summary>
        /// Gets the specified action.
        /// </summary>
        /// <param name="consumer">The consumer.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>the Action with the specified identifier, or null if none exists</returns>
        public Action GetAction(IActionConsumer consumer, string identifier)
        {
            // Uses the runtime type, so actions declared on base consumer types are found through
            // the inheritance walk.
            return GetAction(consumer.GetType(), identifier);
        }

        /// <summary>
        /// Gets the action for the specified form type/action identifier.
        /// </summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>
        /// the Action with the specified identifier, or null if none exists
        /// </returns>
        public Action GetAction(Type typeOfConsumer, string identifier)
        {
            Action action = null;
            // Climbs BaseType until a match is found or the chain ends at null, so an action on a
            // derived type shadows one with the same identifier on a base type.
            for (; (action == null) && (identifier != null) && (typeOfConsumer != null); typeOfConsumer = typeOfConsumer.BaseType)
            {
                ArrayList sortedActions = (ArrayList)mSortedActionsByType[typeOfConsumer];
                if (sortedActions != null)
                {
                    // Searches with the bare identifier string, which relies on the sorted list's
                    // comparison accepting a string as well as an Action.
                    int index = sortedActions.BinarySearch(identifier);
                    if (index > -1)
                    {
                        action = (Action)sortedActions[index];
                        if (action?.IsAvailable == false)
                        {
                            string message = "GetAction('" + typeOfConsumer.Name + ", '" + identifier + "') returned an Action where IsAvailable = false.";
                            LogManager.Log(Level.Low, message);
                        }
                    }
                }
            }

            return action;
        }

        /// <summary>
        /// Gets the actions for all forms that form a given consumer's inheritance hierarchy.
        /// Eliminates duplicates that may occur from overridden action identifiers.
        /// </summary>
        /// <param name="consumer">The consumer.</param>
        /// <returns>
        /// the available actions for the specified form type
        /// </returns>
        public Action[] GetActions(IActionConsumer consumer)
        {
            // The consumer filters by its own rule after the inherited, de-duplicated list is
            // built.
            return GetActions(consumer.GetType()).Where(action => consumer.IsActionAvailable(action)).ToArray();
        }

        /// <summary>Gets the actions for all forms that form a given IActionConsumer's
        /// inheritance hierarchy.  Eliminates duplicates that may occur from overridden
        /// action identifiers.
        /// </summary>
        /// <param name="typeOfConsumer">Type of the form.</param>
        /// <returns>the available actions for the specified form type</returns>
        public IEnumerable<Action> GetActions(Type typeOfConsumer)
        {
            ArrayList availableActions = new ArrayList();
            ArrayList actionIdentifiers = new ArrayList();
            // The walk stops at the first base type that does not implement IActionConsumer, so
            // actions registered on a type above that point are never included.
            while (typeOfConsumer.GetInterface(mActionConsumerInterfaceName) != null)
            {
                ArrayList formActions = (ArrayList)mActionsByType[typeOfConsumer];
                if (formActions != null)
                {
                    // Iterates backwards because the result is reversed at the end; derived types
                    // are visited first, so their actions win over same-identifier base actions.
                    for (int index = formActions.Count - 1; index > -1; index--)
                    {
                        Action action = (Action)formActions[index];
                        if (action.IsAvailable)
                        {
                            // actionIdentifiers holds Action objects but is searched with an
                            // identifier string, so the order relies on Action comparing
                            // consistently against both.
                            int aiIndex = actionIdentifiers.BinarySearch(action.Identifier);
                            if (aiIndex < 0)
                            {
                                availableActions.Add(action);
                                // Inserts at the complement of the miss index to keep
                                // actionIdentifiers sorted for the next search.
                                actionIdentifiers.Insert(~aiIndex, action);
                            }
                        }
                    }
                }

                typeOfConsumer = typeOfConsumer.BaseType;
            }

            actionIdentifiers.Clear();
            // Reversing turns the backward, derived-first walk into base-type actions first, each
            // type's actions in registration order; for a derived D over a base B it yields B's
            // actions, then D's.
            availableActions.Reverse();
            return availableActions.OfType<Action>();
        }
    }
}
