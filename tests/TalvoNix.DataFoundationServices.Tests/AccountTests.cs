/*
 * Checks account hierarchy and quantity contribution rules on the job FoundationJobEnvironment
 * loads once from stored rows. The collection attribute shares that loaded job with the other
 * tests in the collection instead of loading another one.
 */
using System;
using System.Linq;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.DataFoundationServices.Tests.FoundationJobEnvironment;

namespace TalvoNix.DataFoundationServices.Tests
{
	[Collection(FoundationJobEnvironment.CollectionName)]
	public class AccountTests
	{
		[Fact]
		public void AccountsOfALoadedJobFormTheirHierarchyThroughTheParentAccount()
		{
			// Accounts are looked up by code ("100", "200") as well as by UID (Earthwork,
			// Excavation).
			AccountFactory factory = AccountFactory.GetFactory();
			Account top = factory.GetAccount(LoadedJob, "100");
			Account middle = factory.GetAccount(LoadedJob, Earthwork);
			Account leaf = factory.GetAccount(LoadedJob, Excavation);

			Assert.Equal("Site work", top.Description);
			Assert.Null(top.Parent);
			Assert.Same(top, middle.Parent);
			Assert.Same(middle, leaf.Parent);
			Assert.Equal(new[] { middle }, top.Children.Cast<Account>());
			Assert.Empty(leaf.Children);
			// Levels count from 1 at the top: 100 is 1, 100-20 is 2, 100-20-5 is 3, and the
			// top-level 200 is 1 again.
			Assert.Equal(new[] { 1, 2, 3, 1 }, new[] { top, middle, leaf, factory.GetAccount(LoadedJob, "200") }.Select(a => a.HierarchyLevel));
			// Parents sort before their children, and a child before the parent's next sibling.
			Assert.Equal(new[] { "100", "100-20", "100-20-5", "200" },
				factory.GetBusinessObjects(LoadedJob).Cast<Account>().Where(a => a.Code != "300" && a.Parent?.UID != Fencing)
					.OrderBy(a => a.HiddenSort, StringComparer.Ordinal).Select(a => a.Code));
			// Normal style on a level-3 account maps to AccountLevel3.
			Assert.Equal(DisplayStyle.AccountLevel3, Account.GetDisplayStyle(DisplayStyle.Normal, leaf.HierarchyLevel));
		}

		[Fact]
		public void AChildAccountMayAddOnlyQuantitiesWhoseUnitsItsParentCanTake()
		{
			AccountFactory accounts = AccountFactory.GetFactory();
			Account parent = accounts.GetAccount(LoadedJob, Fencing), inFeet = accounts.GetAccount(LoadedJob, FencingInFeet), inEach = accounts.GetAccount(LoadedJob, FencingInEach);

			// Linear feet convert into the parent's meters; "Unit" units (each, box) convert into nothing but themselves.
			Assert.True(inFeet.IsQuantityContributorPrimaryAllowed);
			// Its secondary box cannot go into the parent's secondary each, and feet are no count
			// for the parent's secondary.
			Assert.False(inFeet.IsQuantityContributorSecondaryAllowed);
			Assert.False(inFeet.IsQuantityContributorPrimaryToSecondaryAllowed);
			Assert.False(inEach.IsQuantityContributorPrimaryAllowed);
			// Its primary each matches the parent's secondary each, so it may add primary to
			// secondary, but not into the parent's meters.
			Assert.True(inEach.IsQuantityContributorPrimaryToSecondaryAllowed);
			Assert.False(inEach.IsQuantityContributorSecondaryAllowed);
			// A top-level account has no parent to add to.
			Assert.False(parent.IsQuantityContributorPrimaryAllowed);
			// With no unit on the parent side, no contribution is possible.
			Assert.False(Account.CanContributeQuantity(parent.UnitOfMeasure, null));
		}
	}
}
