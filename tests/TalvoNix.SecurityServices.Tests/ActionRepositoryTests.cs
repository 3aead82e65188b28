/*
 * Exercises the process-wide ActionRepository through nested consumer types. The tests cover
 * registration, lookup by type, instance and type name, and the climb through base types. They
 * also cover the order of GetActions, the handling of duplicate identifiers, removal, separators,
 * filtering by consumer and by licensed module, and how Action.Do dispatches to a handler.
 */
using System;
using System.Collections;
using System.Linq;
using TalvoNix.SecurityServices;
using Xunit;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.SecurityServices.Tests
{
    // The repository is one instance per process, so every test registers on its own consumer types.
    public class ActionRepositoryTests
    {
        /// <summary>
        /// Public so that AuthorizationTests can derive from it. Available drives
        /// IsActionAvailable, and Handled collects the identifiers that reach HandleSave.
        /// </summary>
        public class Consumer : IActionConsumer
        {
            public bool Available = true;
            public readonly ArrayList Handled = new ArrayList();

            public bool IsFocusRequired { get { return false; } }

            public bool IsActionAvailable(Action action) { return Available; }

            public bool IsActionVisible(Action action, ActionEventArgs e) { return true; }

            public bool IsActionEnabled(Action action, ActionEventArgs e) { return true; }

            public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames) { return action.DestinationDialogType; }

            /// <summary>
            /// Nothing here calls this method directly. Do on the action "Save" is expected to
            /// reach it, while an action with no matching handler makes Do throw
            /// MissingMethodException.
            /// </summary>
            private void HandleSave(object sender, ActionEventArgs e) { Handled.Add(((Action)sender).Identifier); }
        }

        private class RegisterConsumer : Consumer { }
        private class DerivedConsumer : RegisterConsumer { }
        private class LookupBase : Consumer { }
        private class LookupDerived : LookupBase { }
        private class OrderBase : Consumer { }
        private class OrderDerived : OrderBase { }
        private class DuplicateConsumer : Consumer { }
        private class RemoveConsumer : Consumer { }
        private class SeparatorConsumer : Consumer { }
        private class FilterConsumer : Consumer { }
        private class ModuleConsumer : Consumer { }
        private class DoConsumer : Consumer { }
        /// <summary>
        /// Does not implement IActionConsumer. BelowNonConsumer derives from it and implements the
        /// interface itself, which puts a non-consumer in its base chain.
        /// </summary>
        private class NotAConsumer { }
        private class BelowNonConsumer : NotAConsumer, IActionConsumer
        {
            public bool IsFocusRequired { get { return false; } }
            public bool IsActionAvailable(Action action) { return true; }
            public bool IsActionVisible(Action action, ActionEventArgs e) { return true; }
            public bool IsActionEnabled(Action action, ActionEventArgs e) { return true; }
            public Type GetDestinationDialogType(Action action, ArrayList selectedObjects, ArrayList selectedColumnNames) { return null; }
        }

        private static ActionRepository Repository { get { return ActionRepository.Instance; } }

        /// <summary>
        /// Registers an item for both the menu and the context menu with no priority. The caption
        /// prefixes "&amp;", which Windows Forms menus read as an access-key marker.
        /// </summary>
        private static Action AddItem(Type consumer, string identifier, Action parent = null)
        {
            return Repository.Add(consumer, identifier, parent, InterfaceFlags.Menu | InterfaceFlags.ContextMenu, InterfacePriority.None, "&" + identifier, null);
        }

        [Fact]
        public void RegisteredActionIsFoundByTypeAndByTypeName()
        {
            // This overload registers a top-level menu with its caption. Save is then added under
            // it as a child.
            Action file = Repository.Add(typeof(RegisterConsumer), "File", "&File", InterfacePriority.None);
            Action save = AddItem(typeof(RegisterConsumer), "Save", file);

            Assert.Same(save, Repository.GetAction(typeof(RegisterConsumer), "Save"));
            // An instance of a derived type finds the action registered on its base type.
            Assert.Same(save, Repository.GetAction(new DerivedConsumer(), "Save"));
            Assert.Same(save, Repository.GetAction("RegisterConsumer", "Save"));
            // FullIdentifier joins the parent's and the child's identifiers with "|".
            Assert.Equal("File|Save", save.FullIdentifier);
            Assert.True(file.IsParent);
            // An unknown identifier yields null rather than an exception.
            Assert.Null(Repository.GetAction(typeof(RegisterConsumer), "Open"));
        }

        [Fact]
        public void LookupClimbsBaseTypesAndDerivedActionShadowsBase()
        {
            Action baseCopy = AddItem(typeof(LookupBase), "Copy");
            Action basePaste = AddItem(typeof(LookupBase), "Paste");
            Action derivedCopy = AddItem(typeof(LookupDerived), "Copy");

            Assert.Same(derivedCopy, Repository.GetAction(typeof(LookupDerived), "Copy"));
            // The derived type has no Paste, so the lookup climbs to LookupBase. Copy, however,
            // resolves to the derived registration.
            Assert.Same(basePaste, Repository.GetAction(typeof(LookupDerived), "Paste"));
            Assert.Same(baseCopy, Repository.GetAction(typeof(LookupBase), "Copy"));
        }

        [Fact]
        public void GetActionsListsBaseActionsFirstWithoutDuplicateIdentifiers()
        {
            // The base registers Zoom and then Alpha, and the derived type registers Zoom and then
            // Beta. The expected list is the base's Alpha, then the derived Zoom and Beta, so the
            // base's Zoom is dropped.
            Action b1 = AddItem(typeof(OrderBase), "Zoom");
            Action b2 = AddItem(typeof(OrderBase), "Alpha");
            Action d1 = AddItem(typeof(OrderDerived), "Zoom");
            Action d2 = AddItem(typeof(OrderDerived), "Beta");

            // each identifier once, the derived type's action winning, in registration order per type
            Assert.Equal(new[] { b2, d1, d2 }, Repository.GetActions(typeof(OrderDerived)).ToArray());
        }

        [Fact]
        public void GetActionsStopsAtTheFirstTypeThatIsNoConsumer()
        {
            // This action is registered on a type that is not a consumer, so the base-type walk
            // from BelowNonConsumer stops before reaching it.
            AddItem(typeof(NotAConsumer), "Hidden");
            Action own = AddItem(typeof(BelowNonConsumer), "Own");

            Assert.Equal(new[] { own }, Repository.GetActions(typeof(BelowNonConsumer)).ToArray());
        }

        [Fact]
        public void SecondActionWithTheSameIdentifierIsNotRegistered()
        {
            Action first = AddItem(typeof(DuplicateConsumer), "Print");
            // The second Add still returns a new Action object, but the repository keeps and
            // returns the first.
            Action second = AddItem(typeof(DuplicateConsumer), "Print");

            Assert.NotSame(first, second);
            Assert.Same(first, Repository.GetAction(typeof(DuplicateConsumer), "Print"));
            Assert.Same(first, Repository.GetAction("DuplicateConsumer", "Print"));
            Assert.Single(Repository.GetActions(typeof(DuplicateConsumer)));
        }

        [Fact]
        public void RemovedActionIsNoLongerFound()
        {
            AddItem(typeof(RemoveConsumer), "Delete");
            Action keep = AddItem(typeof(RemoveConsumer), "Keep");

            // Remove returns non-null for an action that exists.
            Assert.NotNull(Repository.Remove(typeof(RemoveConsumer), "Delete"));

            Assert.Null(Repository.GetAction(typeof(RemoveConsumer), "Delete"));
            Assert.Null(Repository.GetAction("RemoveConsumer", "Delete"));
            Assert.Equal(new[] { keep }, Repository.GetActions(typeof(RemoveConsumer)).ToArray());
        }

        [Fact]
        public void SeparatorsAreListedButNeverFoundByIdentifier()
        {
            Action menu = Repository.Add(typeof(SeparatorConsumer), "Edit", "&Edit", InterfacePriority.None);
            Action cut = AddItem(typeof(SeparatorConsumer), "Cut", menu);
            // This separator overload takes a parent but no identifier. Two separators under one
            // parent are both listed, unlike the duplicate Print registrations.
            Action first = Repository.Add(typeof(SeparatorConsumer), menu, InterfaceFlags.Menu, InterfacePriority.None);
            Action second = Repository.Add(typeof(SeparatorConsumer), menu, InterfaceFlags.Menu, InterfacePriority.None);

            Assert.True(first.IsSeparator);
            Assert.Equal(new[] { menu, cut, first, second }, Repository.GetActions(typeof(SeparatorConsumer)).ToArray());
            // A separator's own Identifier still finds nothing through GetAction.
            Assert.Null(Repository.GetAction(typeof(SeparatorConsumer), first.Identifier));
        }

        [Fact]
        public void ConsumerFiltersItsActionsAndUnlicensedModulesHideActions()
        {
            AddItem(typeof(FilterConsumer), "Export");
            // The instance overload of GetActions filters on the consumer's IsActionAvailable.
            Assert.Single(Repository.GetActions(new FilterConsumer()));
            Assert.Empty(Repository.GetActions(new FilterConsumer { Available = false }));

            // no licence is held in this build, so an action needing a module is not available
            Action scheduled = Repository.Add(typeof(ModuleConsumer), "Schedule", null, InterfaceFlags.Menu, InterfacePriority.None, "Schedule", null, ModuleFlags.Schedule);
            // No licence is held, so an action that needs the Schedule module is not available.
            Assert.False(scheduled.IsAvailable);
            // GetActions by type leaves out the unavailable action.
            Assert.Empty(Repository.GetActions(typeof(ModuleConsumer)));
            // Direct lookup still returns it.
            Assert.Same(scheduled, Repository.GetAction(typeof(ModuleConsumer), "Schedule"));
        }

        [Fact]
        public void DoRunsTheConsumerHandlerOrTheAttachedExecuteHandler()
        {
            var consumer = new DoConsumer();
            Action save = AddItem(typeof(DoConsumer), "Save");
            var args = new ActionEventArgs(save, null, null, InterfaceFlags.Menu);

            // With no ExecuteHandler attached, Do reaches the consumer's own handler, which
            // records "Save".
            save.Do(consumer, new object[] { save, args });
            Assert.Equal(new[] { "Save" }, consumer.Handled.ToArray());

            ActionEventArgs received = null;
            // Once an ExecuteHandler is attached, Do raises it with the given args. Handled stays
            // at one entry, so the consumer's handler is not called again.
            save.ExecuteHandler += (sender, e) => received = e;
            save.Do(consumer, new object[] { save, args });
            Assert.Same(args, received);
            Assert.Single(consumer.Handled);

            Action missing = AddItem(typeof(DoConsumer), "Unknown");
            // "Unknown" has no handler on the consumer, so Do is expected to throw.
            Assert.Throws<MissingMethodException>(() => missing.Do(consumer, new object[] { missing, args }));
        }
    }
}
