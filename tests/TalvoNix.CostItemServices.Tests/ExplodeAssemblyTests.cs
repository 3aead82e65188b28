/*
 * Builds a job with one cost item that employs a crew assembly, whose single labour member
 * employment points to the assembly through ParentUID. It explodes the assembly through the cost
 * item factory and checks that the assembly is deleted and the member is left without a parent.
 * While the explode runs, a handler on the factory's UndoCustomWorkRequest event captures the undo
 * request. The test then sends that request and checks that one live assembly employment again
 * holds the crew, with the labour resource as its only member. The factories must be set up before
 * the load, and the job must be marked Loaded before the explode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TalvoNix.JobServices;
using TalvoNix.NetworkServices.Common;
using TalvoNix.PayItemServices.Alternates;
using TalvoNix.CostItemServices.Parametric;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using Xunit;
using static TalvoNix.ResourceServices.Tests.ResourceTestEnvironment;

namespace TalvoNix.CostItemServices.Tests
{
	/// <summary>
	/// Exploding an assembly employment moves its members onto the cost item on their own; the
	/// move registers a request that undoes it.
	/// </summary>
	public class ExplodeAssemblyTests
	{

		/// <summary>
		/// Starts from a labour resource row and points its cost driver, unit of measure and
		/// alternate unit of measure at the given uids, with both units set to the same one.
		/// </summary>
		private static object[] Resource(Guid uid, Guid unitOfMeasure, Guid costDriver)
		{
			object[] row = ResourceRow(uid, "LAB", ResourceTypes.Labour, 1);
			Set(ResourceFactory.GetFactory(), row, "CostDriverUID", costDriver);
			Set(ResourceFactory.GetFactory(), row, "UnitOfMeasureUID", unitOfMeasure);
			Set(ResourceFactory.GetFactory(), row, "AlternateUnitOfMeasureUID", unitOfMeasure);
			return row;
		}

		/// <summary>
		/// Public and static because RequestLocalWork calls it by name on the business object
		/// thread, passing the rows table as its argument.
		/// </summary>
		public static Job Load(Hashtable rows)
		{
			return LoadJob("Explode-1", rows);
		}

		[Fact]
		public void MovingTheMembersOfAnAssemblyCanBeUndone()
		{
			// The cost item windows' job start: the start-up's factories.
			typeof(CostItemWindowTests).GetMethod("LoadCostItemJob", BindingFlags.Static | BindingFlags.NonPublic).Invoke(null, null);
			// Each factory is initialized only while its TableName is still null, so a later run
			// in the same process skips it; the lock keeps two callers that lock on this type from
			// initializing together.
			lock (typeof(ExplodeAssemblyTests))
			{
				// The start-up's factories that a delete and an undelete go through.
				if (ExcelLinkFactory.GetFactory().TableName == null)
					ExcelLinkFactory.Initialize();
				if (InputControlFactory.GetFactory().TableName == null)
					InputControlFactory.Initialize();
				if (CostItemAssemblyCalculationLinkFactory.GetFactory().TableName == null)
					CostItemAssemblyCalculationLinkFactory.Initialize();
			}

			// Fresh uids on each run keep these rows apart from those of other jobs loaded in the
			// same process.
			Guid alternate = Guid.NewGuid(), detail = Guid.NewGuid(), fixedDriver = Guid.NewGuid(), linear = Guid.NewGuid(), overhead = Guid.NewGuid(), fixedCost = Guid.NewGuid(), each = Guid.NewGuid();
			Guid costItemUID = Guid.NewGuid(), crew = Guid.NewGuid(), labor = Guid.NewGuid(), assemblyUID = Guid.NewGuid(), memberUID = Guid.NewGuid();
			EmploymentFactory employments = EmploymentFactory.GetFactory();
			// Each key is a table name and each value is that table's rows; the cost item refers
			// by uid to the alternate, cost source, quantity driver, curve and segment set up just
			// before it.
			Hashtable rows = new Hashtable
			{
				{ "Alternates", new[] { Row(AlternateFactory.GetFactory(), alternate, "Code", Alternate.BaseCode) } },
				{ "CostSources", new[] { Row(CostSourceFactory.GetFactory(), detail, "Description", CostSource.Detail) } },
				{ "QuantityDrivers", new[] { Row(QuantityDriverFactory.GetFactory(), fixedDriver, "Description", "Fixed") } },
				{ "CostCurves", new[] { Row(CostCurveFactory.GetFactory(), linear, "Description", CostCurveFactory.LinearDescription) } },
				{ "CostSegments", new[] { Row(CostSegmentFactory.GetFactory(), overhead, "Description", CostSegmentFactory.JobOverheadDescription) } },
				{ "CostItems", new[] { Row(CostItemFactory.GetFactory(), costItemUID, "Code", "10", "Description", "Excavation",
					"AlternateUID", alternate, "CostSourceUID", detail, "QuantityDriverUID", fixedDriver,
					"DefaultCostCurveUID", linear, "CostSegmentUID", overhead, "IsCBSItem", true) } },
				{ "CostDrivers", new[] { Row(CostDriverFactory.GetFactory(), fixedCost, "Description", "Fixed") } },
				{ "UnitsOfMeasure", new[] { Row(UnitOfMeasureFactory.GetFactory(), each, "Name", "Each"), Row(UnitOfMeasureFactory.GetFactory(), Guid.NewGuid(), "Name", "Hour") } },
				{ "Resources", new[] { Resource(labor, each, fixedCost) } },
				{ "ResourceCosts", new[] { CostRow(labor, 1, "Total", 40, "Labor", 40, "Labor Base", 40) } },
				{ "ResourceAssemblies", new[] { Row(ResourceAssemblyFactory.GetFactory(), crew, "Code", "CREW") } },
				{ "ResourceEmployments", new[]
					{
						Row(employments, assemblyUID, "EmploymentType", (int)Employment.EmploymentTypes.AssemblyEmployment,
							"CostItemUID", costItemUID, "ResourceAssemblyUID", crew, "CostDriverUID", fixedCost, "Description", "CREW"),
						Row(employments, memberUID, "EmploymentType", (int)Employment.EmploymentTypes.ResourceEmployment,
							"CostItemUID", costItemUID, "ResourceAssemblyUID", crew, "ResourceUID", labor, "ParentUID", assemblyUID, "CostDriverUID", fixedCost, "Description", "LAB"),
					}
				},
			};
			// Loaded on the business object thread, as the program does.
			Job job = (Job)BusinessObjectRequestManager.RequestLocalWork(null, typeof(ExplodeAssemblyTests), false, nameof(Load), null, rows);
			// The state the load (Job.LoadWork) leaves the job in, in which batches start.
			typeof(Job).GetField("mJobState", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(job, Job.JobState.Loaded);
			Employment assembly = employments.GetEmployment(job, assemblyUID);

			// The event hands over the undo request that the explode registers, and the handler
			// keeps it here.
			IRequest undo = null;
			CostItemFactory.UndoCustomWorkRequestEventHandler register = (j, originatingRequestID, undoRequest) => undo = undoRequest;
			CostItemFactory.GetFactory().UndoCustomWorkRequest += register;
			try
			{
				CostItemFactory.GetFactory().RequestExplodeResourceAssembly(new List<Employment> { assembly }, job);
			}
			finally
			{
				// Removed in finally so the handler does not stay on the factory after this call,
				// even if the explode throws.
				CostItemFactory.GetFactory().UndoCustomWorkRequest -= register;
			}

			Assert.True(assembly.IsDeleted);
			// The member is looked up again by uid to confirm that it now stands on the cost item
			// without a parent.
			Assert.Equal(Guid.Empty, employments.GetEmployment(job, memberUID).ParentUID);
			Assert.NotNull(undo);

			// As the undo controller sends it.
			BusinessObjectRequestManager.SendRequestCommon(undo, null, null);

			// Single fails when there is no live assembly employment or more than one, so this
			// also proves the undo restored exactly one.
			AssemblyEmployment restored = employments.GetBusinessObjects(job).OfType<AssemblyEmployment>().Single(e => !e.IsDeleted);
			Assert.Equal(crew, restored.ResourceAssemblyUID);
			// The member list must be exactly the labour resource, with no duplicates or extras.
			Assert.Equal(new[] { labor }, restored.MemberEmployments.Cast<Employment>().Select(e => e.ResourceUID).ToArray());
			// Exactly one live resource employment shows that the undo reattached the member
			// rather than adding a second one.
			Assert.Single(employments.GetBusinessObjects(job).OfType<ResourceEmployment>().Where(e => !e.IsDeleted));
		}
	}
}
