/*
 * Builds foundation records through their factories and checks the values derived from them:
 * contacts, cost curves and drivers, timesheet add-ons, workers' comp overrides, and competitors.
 * Most tests share one lazily loaded job. Changes go through
 * BusinessObjectRequestManager.RequestWork, which names the target object, a method or property
 * setter, and its arguments, while reads are made directly. The last test loads its own job with
 * seeded rows, listens for competitor updates, and waits for a refresh after a contact
 * synchronization.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using TalvoNix.JobServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.ResourceServices.Tests
{
	/// <summary>The records the resources and timesheets refer to, made through their factories on the business object thread.</summary>
	public class FoundationDataTests
	{
		private static readonly object mLock = new object();
		private static Job mJob;

		private static Job Job
		{
			get
			{
				// Loads the job once under the lock, so tests running in parallel share one job
				// instead of loading two.
				lock (mLock)
					return mJob ?? (mJob = LoadJob("Yard-303", new Hashtable()));
			}
		}

		[Fact]
		public void ContactMadeThroughItsFactoryIsDescribedByCompanyAndNameAndFindModeTakesOnlyActiveOnes()
		{
			ContactFactory factory = ContactFactory.GetFactory();
			// Created under the key OL-1, by which GetContact finds the same object.
			Contact contact = (Contact)BusinessObjectRequestManager.RequestWork(Job, factory, "CreateContact", null, Job, "OL-1");
			BusinessObjectRequestManager.RequestWork(Job, contact, "set_CompanyName", null, "Acme Paving");
			BusinessObjectRequestManager.RequestWork(Job, contact, "set_FirstName", null, "Ann");
			BusinessObjectRequestManager.RequestWork(Job, contact, "set_LastName", null, "Lee");

			Assert.Same(contact, factory.GetContact(Job, "OL-1"));
			// Company, then " - ", then first and last name.
			Assert.Equal("Acme Paving - Ann Lee", contact.ContactDescriptor);
			Assert.Equal("Ann Lee", contact.GetFullName(false));
			Assert.True(factory.IsValidInFindMode(Job, contact));
			// A deactivated contact is rejected in find mode.
			BusinessObjectRequestManager.RequestWork(Job, contact, "set_IsActive", null, false);
			Assert.False(factory.IsValidInFindMode(Job, contact));
		}

		[Fact]
		public void PredefinedLinearCostCurveIsMadeOnceWithItsPointsAndDriversAreRecognizedByDescription()
		{
			CostCurve linear = (CostCurve)BusinessObjectRequestManager.RequestWork(Job, CostCurveFactory.GetFactory(), "GetLinearCostCurve", null, Job);
			CostCurve again = (CostCurve)BusinessObjectRequestManager.RequestWork(Job, CostCurveFactory.GetFactory(), "GetLinearCostCurve", null, Job);
			CostDriver fixedDriver = (CostDriver)BusinessObjectRequestManager.RequestWork(Job, CostDriverFactory.GetFactory(), "GetFixedCostDriver", null, Job);

			// A second request for the linear curve returns the same object rather than a new one.
			Assert.Same(linear, again);
			CostCurvePoint[] points = linear.GetPoints();
			// Two points, running from 0% to 100% of both duration and value.
			Assert.Equal(new[] { 0.0, 100.0 }, new[] { points[0].DurationPercent, points[1].DurationPercent });
			Assert.Equal(new[] { 0.0, 100.0 }, new[] { points[0].ValuePercent, points[1].ValuePercent });
			Assert.True(fixedDriver.IsFixed);
			Assert.False(fixedDriver.IsDuration);
			// The fixed driver is also found by its description, "Fixed".
			Assert.Same(fixedDriver, CostDriverFactory.GetFactory().GetCostDriver(Job, "Fixed"));
		}

		[Fact]
		public void TimesheetAddOnAmountsAddUpToTheirParentsAndTheTotal()
		{
			TimesheetAddOn addOn = (TimesheetAddOn)BusinessObjectRequestManager.RequestWork(Job, TimesheetAddOnFactory.GetFactory(), "CreateTimesheetAddOn", null, Job, "Per diem");

			// set_Item is the indexer's setter.
			BusinessObjectRequestManager.RequestWork(Job, addOn.Amount, "set_Item", null, Index("Labor Base"), 30.0);
			BusinessObjectRequestManager.RequestWork(Job, addOn.Amount, "set_Item", null, Index("OE Fuel"), 12.0);

			Assert.Equal(30.0, addOn.GetAmount(Index("Labor")), 6);
			Assert.Equal(12.0, addOn.GetAmount(Index("Owned Equipment")), 6);
			// Quantity is the total: 30 + 12 = 42.
			Assert.Equal(42.0, addOn.GetAmount(TimesheetAddOn.Quantity), 6);
		}

		[Fact]
		public void WorkersCompRateIsTheOneInTheSlotOfTheGeographicArea()
		{
			GeographicArea ohio = (GeographicArea)BusinessObjectRequestManager.RequestWork(Job, GeographicAreaFactory.GetFactory(), "CreateGeographicArea", null, Job, "Ohio");
			GeographicArea iowa = (GeographicArea)BusinessObjectRequestManager.RequestWork(Job, GeographicAreaFactory.GetFactory(), "CreateGeographicArea", null, Job, "Iowa");
			// Iowa takes rate slot 3; Ohio keeps the slot it was created with.
			BusinessObjectRequestManager.RequestWork(Job, iowa, "set_RateIndex", null, 3);
			WorkersCompOverride carpenters = (WorkersCompOverride)BusinessObjectRequestManager.RequestWork(Job, WorkersCompOverrideFactory.GetFactory(), "CreateWorkersCompOverride", null, Job, "Carpenters");

			BusinessObjectRequestManager.RequestWork(Job, carpenters.Rate, "set_Item", null, 3, 12.5);

			// Slot 3 holds 12.5, so Iowa reads 12.5, while Ohio and an unknown area (Guid.Empty)
			// read 0.
			Assert.Equal(12.5, carpenters.GetRate(iowa.UID), 6);
			Assert.Equal(0.0, carpenters.GetRate(ohio.UID), 6);
			Assert.Equal(0.0, carpenters.GetRate(Guid.Empty), 6);
		}

		/// <summary>
		/// A job contact linked anew to an address book contact by a synchronization tells the job's competitors that
		/// name it to refresh.
		/// </summary>
		[Fact]
		public void SynchronizedContactRefreshesTheCompetitorsThatNameIt()
		{
			Start();
			lock (mLock)
			{
				// The competitor factory is initialized at most once, under the shared lock, when
				// it has no table yet.
				if (CompetitorFactory.GetFactory().TableName == null)
					CompetitorFactory.Initialize();
			}
			Guid contact = Guid.NewGuid(), competitor = Guid.NewGuid(), libraryContact = Guid.NewGuid();
			// The job holds one contact with key OL-7 and one competitor that refers to it through
			// ContactUID.
			Job job = LoadJob("Bid-707", new Hashtable
			{
				{ "Contacts", new[] { Row(ContactFactory.GetFactory(), contact, "OutlookEntryID", "OL-7", "CompanyName", "Acme Paving") } },
				{ "Competitors", new[] { Row(CompetitorFactory.GetFactory(), competitor, "ContactUID", contact) } },
			});
			var refreshed = new List<Guid>();
			// The list is locked because the handler and the polling test may run on different
			// threads.
			CompetitorFactory.GetFactory().AddBusinessObjectsUpdatedEventHandler(job, args =>
			{
				lock (refreshed)
					refreshed.AddRange(args.UpdatedArgsList.OfType<BusinessObjectUpdatedEventArgs>().Select(x => x.UpdatedObject.UID));
			});

			// The address book's values for the job contact, as ContactFactory sends them to the job.
			BusinessObjectRequestManager.RequestWork(job, ContactFactory.GetFactory(), "UpdateObjectsWork", null, job,
				new[] { new Dictionary<string, object> { { "UID", libraryContact }, { "JobObjectUid", contact }, { "CompanyName", "Acme Paving Ltd" } } },
				false, new Dictionary<Guid, Guid>());

			// Polls for up to 5 seconds, because the refresh comes through the update event rather
			// than as RequestWork's result.
			Assert.True(SpinWait.SpinUntil(() => { lock (refreshed) return refreshed.Contains(competitor); }, 5000));
		}
	}
}
