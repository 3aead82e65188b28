/*
 * A stub IActionAuthorizationManager decides restriction and grant by comparing a built key string
 * with its public fields. The test changes those fields and checks Action.GetIsEnabled with and
 * without an identifier prefix and a destination dialog type. The manager is installed statically
 * on both Action and ActionDestination, and the finally block resets both to null so that later
 * tests in the process run without it.
 */
using System;
using System.Collections;
using TalvoNix.SecurityServices;
using Xunit;
using Action = TalvoNix.SecurityServices.Action;

namespace TalvoNix.SecurityServices.Tests
{
    public class AuthorizationTests
    {
        private class Manager : IActionAuthorizationManager
        {
            public string Restricted;
            public string Granted;
            public Type RestrictedDestination;

            private static string Key(Action action, string prefix)
            {
                // With prefix "Jobs" and the action Open on AuthConsumer, the key is
                // "Jobs|AuthConsumer|Open". With a null prefix it is "AuthConsumer|Open".
                return (prefix == null ? string.Empty : prefix + "|") + action.TypeOfConsumer.Name + "|" + action.FullIdentifier;
            }

            public bool IsRestricted(Action action, string identifierPrefix) { return Key(action, identifierPrefix) == Restricted; }
            public bool IsRestricted(ActionDestination destination) { return destination.DestinationType == RestrictedDestination; }
            public bool IsGranted(Action action, string identifierPrefix) { return Key(action, identifierPrefix) == Granted; }
            /// <summary>
            /// Destinations are never granted, so a restricted destination cannot be enabled again
            /// by a grant.
            /// </summary>
            public bool IsGranted(ActionDestination destination) { return false; }
            public bool IsFeatureAvailable(string featureFlagName) { return true; }
        }

        /// <summary>
        /// Inherits Available = true, so the consumer never filters the action out itself.
        /// </summary>
        private class AuthConsumer : ActionRepositoryTests.Consumer { }
        private class TargetDialog { }

        [Fact]
        public void RestrictedActionOrDestinationIsDisabledUnlessGranted()
        {
            var consumer = new AuthConsumer();
            Action open = ActionRepository.Instance.Add(typeof(AuthConsumer), "Open", null, InterfaceFlags.Menu, InterfacePriority.None, "Open", null);
            var args = new ActionEventArgs(open, null, null, InterfaceFlags.Menu);
            var manager = new Manager();
            Action.SetActionAuthorizationManager(manager);
            ActionDestination.SetActionAuthorizationManager(manager);
            try
            {
                // No field is set yet, so nothing counts as restricted.
                Assert.True(open.GetIsEnabled(consumer, "Jobs", null, args));

                manager.Restricted = "Jobs|AuthConsumer|Open";
                Assert.False(open.GetIsEnabled(consumer, "Jobs", null, args));
                // Without the prefix the key is "AuthConsumer|Open", which does not match the
                // restriction.
                Assert.True(open.GetIsEnabled(consumer, null, null, args));

                manager.Granted = "Jobs|AuthConsumer|Open";
                // A matching grant overrides the matching restriction.
                Assert.True(open.GetIsEnabled(consumer, "Jobs", null, args));

                ActionDestinationRepository.Instance.Add(typeof(TargetDialog), "Target");
                Assert.True(open.GetIsEnabled(consumer, null, typeof(TargetDialog), args));
                manager.RestrictedDestination = typeof(TargetDialog);
                // The prefix is null here, so the key no longer matches Granted, and the
                // restricted destination disables the action.
                Assert.False(open.GetIsEnabled(consumer, null, typeof(TargetDialog), args));
            }
            finally
            {
                // Resetting here keeps the static managers from leaking into other tests, even
                // when an assertion fails.
                Action.SetActionAuthorizationManager(null);
                ActionDestination.SetActionAuthorizationManager(null);
            }
        }
    }
}
