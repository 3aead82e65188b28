/*
 * Models a haul calculator owned by one equipment employment of a cost item. It splits the cost
 * item's take-off quantity over up to three routes, then turns each route's payload, distances,
 * speeds, load and dump times and efficiency into loads, cycle times, hauler hours, and either
 * concurrent haulers or duration. Every value lives in a named column that is read and written
 * through the BusinessObject base. Most setters open a factory batch, write their column and call
 * SetCalculatorDirty, which hands the calculator to the factory while a batch is open and
 * otherwise runs Recalculate at once. Recalculate derives the per-route results first and then the
 * Total columns, either as plain sums or as averages weighted by the RouteScale percentages.
 * Quantity and payload columns take their unit from the cost item through the nested
 * CostItemQuantity type, while distances and speeds use the calculator's own Length unit.
 */
using System;
using System.Data;
using System.Runtime.Serialization;
using TalvoNix.DataAccess;
using TalvoNix.JobServices;
using TalvoNix.ResourceServices;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.CostItemServices
{
	/// <summary>
	/// Each route n (1 to 3) has its own set of numbered columns, and a matching Total column
	/// summarises the three. RouteScale1 to RouteScale3 hold each route's share of QuantityTotal as
	/// a percentage.
	/// </summary>
	public class HaulCalculator : BusinessObject
	{
		/// <summary>
		/// Cache of the owning employment. The Employment property reloads it whenever its UID no
		/// longer matches ResourceEmploymentUID.
		/// </summary>
		private Employment mEmployment;

		/// <summary>
		/// The default constructor.
		/// </summary>
		protected internal HaulCalculator()
		{
		}

		/// <summary>
		/// Method called from the <see cref="HaulCalculator.Dispose()">
		/// Dispose()</see> method.
		/// </summary>
		protected override void Dispose()
		{
			// Drops the cached employment reference before the base class disposes its own state.
			mEmployment = null;
			base.Dispose();
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		protected internal HaulCalculator(Job job, HaulCalculatorFactory factory)
			: base(job, factory)
		{
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		protected internal HaulCalculator(Job job, Employment employment, HaulCalculatorFactory factory)
			: base(job, factory)
		{
			// ResourceEmploymentUID is set before Init because the CostItem property resolves
			// through this UID. That property supplies the unit for every CostItemQuantity that
			// Init creates.
			ResourceEmploymentUID = employment.UID;

			// Init copies the employment's take-off quantity, crew size, hours, hours per shift
			// and resource code into the columns.
			Init(job, employment);
		}

		/// <summary>
		/// The constructor.
		/// </summary>
		protected internal HaulCalculator(Job job, object[] columnValues, HaulCalculatorFactory factory)
			: base(job, columnValues, factory)
		{
			// Here the employment is read back through the Employment property, so it comes from
			// the ResourceEmploymentUID held in columnValues. When that UID is empty, Init
			// receives null on a fresh object and only opens and closes a batch.
			Init(job, Employment);
		}

		/// <summary>
		/// Gets the UI type of the dialog to use when displaying a dialog of
		/// this type of object.
		/// </summary>
		/// <returns>The UI type.</returns>
		public override Type GetRecordDialogType()
		{
			// Returns only the type; no dialog is created here.
			return (typeof(TalvoNix.CostItemServices.GUI.HaulCalculatorDialog));
		}

		/// <summary>
		/// Locates and returns an instance of a <see cref="HaulCalculator"/>
		/// object that is like this one, with certain differences specified by
		/// the parameters.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> in which to locate the
		/// like object.</param>
		/// <param name="parent">The parent <see cref="BusinessObject"/> of the
		/// like object.</param>
		/// <returns>The instance if it was located; otherwise, null is
		/// returned.</returns>
		public override BusinessObject GetLikeInstance(Job job, BusinessObject parent)
		{
			// The like employment is looked up first in the target job under the given parent, and
			// the factory is then asked for that employment's calculator. A like calculator is
			// therefore found only where a like employment exists.
			Employment employment = (Employment)Employment.GetLikeInstance(job, parent);
			if (employment != null)
			{
				return ((HaulCalculatorFactory)mFactory).GetHaulCalculator(job, employment);
			}
			// No matching employment in the target job means no like calculator.
			return null;
		}

		/// <summary>
		/// If the given <paramref name="job"/> is different from this one, then
		/// clones this object to the given <paramref name="job"/>; otherwise,
		/// returns this object.
		/// </summary>
		/// <param name="job">The <see cref="Job"/> to which to clone this
		/// object.</param>
		/// <param name="isMove">True if the clone operation is a move.</param>
		/// <param name="cloned">Set to true if the clone of this object was
		/// actually created; set to false if the clone was not created.</param>
		/// <param name="parentColumnName">The name of this object's parent's
		/// column.</param>
		/// <param name="newParent">This new object's parent.</param>
		/// <returns>The clone, which may or may not be this object.</returns>
		public override BusinessObject CloneTo(Job job, bool isMove, out bool cloned,
			string parentColumnName, BusinessObject newParent)
		{
			// The payload unit's measurement type name and the three raw payload values are
			// captured before cloning, because the clone may sit on a cost item with a different
			// unit or with none. Null stands for no cost item or no unit.
			string unitOfMeasureMeasurementTypeName = (CostItem != null && CostItem.UnitOfMeasure != null ?
				CostItem.UnitOfMeasure.MeasurementType.Name : null);
			// Each payload's Value is kept as a plain double so it can be reapplied to the clone
			// whatever unit the clone ends up with.
			double[] quantities = new double[]
			{
				(double)AveragePayload1.Value,
				(double)AveragePayload2.Value,
				(double)AveragePayload3.Value
			};

			// When the base clone reports cloned as false, the block below is skipped and the base
			// result is returned unchanged.
			HaulCalculator clone = (HaulCalculator)base.CloneTo(job, isMove, out cloned, parentColumnName,
				newParent);

			if (cloned)
			{
				// The payload rewrites and the dirty call below all happen inside a batch opened
				// on the target job, not on this object's job.
				mFactory.BeginBatchOperation(job);

				// The comparison treats null as a value. A unit that was lost, one that was gained
				// and a change between two measurement types all take this branch. Only an
				// unchanged type name skips it.
				if ((clone.CostItem != null && clone.CostItem.UnitOfMeasure != null ?
					clone.CostItem.UnitOfMeasure.MeasurementType.Name : null) != unitOfMeasureMeasurementTypeName)
				{
					// The cost item unit of measure was lost, use previous
					// values as entered values.
					clone.SetColumnValueDirect("AveragePayload1",
						clone.CreateViewDependentValue("AveragePayload1", quantities[0], ViewDependentValueType.Entered));
					clone.SetColumnValueDirect("AveragePayload2",
						clone.CreateViewDependentValue("AveragePayload2", quantities[1], ViewDependentValueType.Entered));
					clone.SetColumnValueDirect("AveragePayload3",
						clone.CreateViewDependentValue("AveragePayload3", quantities[2], ViewDependentValueType.Entered));
					// The weighted payload total is reset to a stored zero. Recalculate, reached
					// through SetCalculatorDirty, rebuilds it from the three payloads and the
					// route scales.
					clone.SetColumnValueDirect("AveragePayloadTotal",
						clone.CreateViewDependentValue("AveragePayloadTotal", 0, ViewDependentValueType.Stored));
				}

				// The clone is marked dirty whether or not its unit changed, so its derived
				// columns are rebuilt in the new job.
				clone.SetCalculatorDirty();

				// Closes the batch opened above; it is reached only when cloned is true.
				mFactory.EndBatchOperation(job);
			}

			return clone;
		}

		/// <summary>
		/// Method called from the BusinessObject snapshot methods.
		/// </summary>
		protected override void CacheValues()
		{
		}

		/// <summary>
		/// Method called from the BusinessObject snapshot methods.
		/// </summary>
		protected override void StoreCachedValues()
		{
		}

		/// <summary>
		/// Copies the owning employment's figures into the calculator. A null employment is allowed
		/// and leaves every column as it was.
		/// </summary>
		private void Init(Job job, Employment employment)
		{
			try
			{
				// The batch spans every write, and the finally block closes it even if a read from
				// the employment throws.
				Factory.BeginBatchOperation(mJob);

				if (employment != null)
				{
					// The take-off quantity's stored value is used, so the route split below is in
					// stored units.
					double quantity = employment.CostItem.TakeOffQuantity.StoredValue;

					// Prime the pump!!! This will make calculations happen
					// with the correct total data.
					SetColumnValueDirect("QuantityTotal",
						CreateViewDependentValue("QuantityTotal", quantity, ViewDependentValueType.Stored));
					// Splits the quantity by the current route percentages. SetQuantities divides
					// by QuantityTotal, which is why QuantityTotal must be written first. For
					// example, 1000 with scales 60, 40, 0 gives 600, 400, 0, and the scales are
					// recomputed as 600 × 100 / 1000 = 60, 40 and 0.
					SetQuantities(new double[]
					{
						quantity * RouteScale1 / 100.0,
						quantity * RouteScale2 / 100.0,
						quantity * RouteScale3 / 100.0
					});

					// The employment's Quantity value becomes ConcurrentHaulersTotal, the divisor
					// Recalculate uses in duration mode.
					SetColumnValueDirect("ConcurrentHaulersTotal", employment.Quantity.Value);
					// HoursPerShift and ResourceCode are not database columns (IsDatabaseColumn =
					// false), so they are refilled here each time the object is built.
					SetColumnValueDirect("HoursPerShift", employment.CostItem.HoursPerShift);
					// The cost item's Hours becomes TotalDurationTotal, the divisor Recalculate
					// uses in quantity mode.
					SetColumnValueDirect("TotalDurationTotal", employment.CostItem.Hours);
					SetColumnValueDirect("ResourceCode", employment.Resource.Code);
				}
			}
			finally
			{
				// Closed in finally so that a throw from the employment reads still ends the
				// batch.
				Factory.EndBatchOperation(mJob);
			}
		}

		/// <summary>
		/// Sets default values for this object.
		/// </summary>
		protected override void SetDefaultValues()
		{
			try
			{
				// All defaults are written in one batch that closes before the base defaults run.
				Factory.BeginBatchOperation(mJob);

				// New calculators start in quantity mode, where Recalculate derives concurrent
				// haulers from TotalDurationTotal instead of a duration from a crew size.
				SetColumnValueDirect("IsQuantityMode", true);
				SetColumnValueDirect("IsDurationMode", false);

				// The unit named Mile is taken only if it exists and measures Length. Otherwise
				// the job's base Length unit is used, matching the Length rule that
				// PreProcessDataColumnEvent enforces on later changes.
				UnitOfMeasure uom = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob, "Mile");
				if (uom == null || !uom.MeasurementType.Name.Equals("Length"))
				{
					uom = UnitOfMeasureFactory.GetFactory().GetBaseUnitOfMeasure(mJob, "Length");
				}
				SetColumnValueDirect("UnitOfMeasureUID", uom.UID);
				// The alternate unit comes from the chosen unit's DefaultAlternateUID.
				SetColumnValueDirect("AlternateUnitOfMeasureUID", uom.DefaultAlternateUID);

				// All of the quantity starts on route 1: RouteScale1 is 100 percent and the other
				// two are 0. Each weighted Total therefore initially equals its route 1 value.
				SetColumnValueDirect("RouteScale1", 100.0);
				SetColumnValueDirect("RouteScale2", 0.0);
				SetColumnValueDirect("RouteScale3", 0.0);

				// Quantity, distance, payload and speed columns hold view-dependent values made by
				// CreateViewDependentValue, so the quantity and payload zeros are CostItemQuantity
				// objects tied to the cost item's unit. Time, load, efficiency and hour columns
				// take bare numbers.
				SetColumnValueDirect("Quantity1",
					CreateViewDependentValue("Quantity1", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("Quantity2",
					CreateViewDependentValue("Quantity2", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("Quantity3",
					CreateViewDependentValue("Quantity3", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("QuantityTotal",
					CreateViewDependentValue("QuantityTotal", 0, ViewDependentValueType.Stored));

				SetColumnValueDirect("HaulDistance1",
					CreateViewDependentValue("HaulDistance1", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("HaulDistance2",
					CreateViewDependentValue("HaulDistance2", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("HaulDistance3",
					CreateViewDependentValue("HaulDistance3", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("HaulDistanceTotal",
					CreateViewDependentValue("HaulDistanceTotal", 0, ViewDependentValueType.Stored));

				SetColumnValueDirect("AveragePayload1",
					CreateViewDependentValue("AveragePayload1", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("AveragePayload2",
					CreateViewDependentValue("AveragePayload2", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("AveragePayload3",
					CreateViewDependentValue("AveragePayload3", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("AveragePayloadTotal",
					CreateViewDependentValue("AveragePayloadTotal", 0, ViewDependentValueType.Stored));

				SetColumnValueDirect("TotalLoads1", 0.0);
				SetColumnValueDirect("TotalLoads2", 0.0);
				SetColumnValueDirect("TotalLoads3", 0.0);
				SetColumnValueDirect("TotalLoadsTotal", 0.0);

				SetColumnValueDirect("LoadTime1", 0.0);
				SetColumnValueDirect("LoadTime2", 0.0);
				SetColumnValueDirect("LoadTime3", 0.0);
				SetColumnValueDirect("LoadTimeTotal", 0.0);

				SetColumnValueDirect("TravelSpeedFull1",
					CreateViewDependentValue("TravelSpeedFull1", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedFull2",
					CreateViewDependentValue("TravelSpeedFull2", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedFull3",
					CreateViewDependentValue("TravelSpeedFull3", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedFullTotal",
					CreateViewDependentValue("TravelSpeedFullTotal", 0, ViewDependentValueType.Stored));

				SetColumnValueDirect("DumpTime1", 0.0);
				SetColumnValueDirect("DumpTime2", 0.0);
				SetColumnValueDirect("DumpTime3", 0.0);
				SetColumnValueDirect("DumpTimeTotal", 0.0);

				SetColumnValueDirect("TravelSpeedEmpty1",
					CreateViewDependentValue("TravelSpeedEmpty1", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedEmpty2",
					CreateViewDependentValue("TravelSpeedEmpty2", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedEmpty3",
					CreateViewDependentValue("TravelSpeedEmpty3", 0, ViewDependentValueType.Stored));
				SetColumnValueDirect("TravelSpeedEmptyTotal",
					CreateViewDependentValue("TravelSpeedEmptyTotal", 0, ViewDependentValueType.Stored));

				SetColumnValueDirect("CycleTime1", 0.0);
				SetColumnValueDirect("CycleTime2", 0.0);
				SetColumnValueDirect("CycleTime3", 0.0);
				SetColumnValueDirect("CycleTimeTotal", 0.0);

				// Cycle times start unplugged, so Recalculate computes them from load, travel and
				// dump times.
				SetColumnValueDirect("IsCycleTimePlugged1", false);
				SetColumnValueDirect("IsCycleTimePlugged2", false);
				SetColumnValueDirect("IsCycleTimePlugged3", false);

				// Efficiency is a percentage. Because Recalculate multiplies by 100 and divides by
				// WorkEfficiency, a value of 100 leaves hauler hours unscaled.
				SetColumnValueDirect("WorkEfficiency1", 100.0);
				SetColumnValueDirect("WorkEfficiency2", 100.0);
				SetColumnValueDirect("WorkEfficiency3", 100.0);
				SetColumnValueDirect("WorkEfficiencyTotal", 100.0);

				SetColumnValueDirect("HaulerHours1", 0.0);
				SetColumnValueDirect("HaulerHours2", 0.0);
				SetColumnValueDirect("HaulerHours3", 0.0);
				SetColumnValueDirect("HaulerHoursTotal", 0.0);

				SetColumnValueDirect("ConcurrentHaulers1", 0);
				SetColumnValueDirect("ConcurrentHaulers2", 0);
				SetColumnValueDirect("ConcurrentHaulers3", 0);
				SetColumnValueDirect("ConcurrentHaulersTotal", 0);

				SetColumnValueDirect("TotalDuration1", 0.0);
				SetColumnValueDirect("TotalDuration2", 0.0);
				SetColumnValueDirect("TotalDuration3", 0.0);
				SetColumnValueDirect("TotalDurationTotal", 0.0);

				// When the factory was given default parents, the first one is taken as the owning
				// employment; the cast requires it to be an Employment.
				if (mFactory.DefaultParentBusinessObjects != null)
				{
					ResourceEmploymentUID = ((Employment)mFactory.DefaultParentBusinessObjects[0]).UID;
				}
			}
			finally
			{
				Factory.EndBatchOperation(mJob);
			}

			// The base defaults run only after this class's batch has closed.
			base.SetDefaultValues();
		}

		/// <summary>
		/// Gets the object that will be used to get the unit of measure
		/// information for the given <paramref name="columnName"/>.
		/// </summary>
		/// <param name="columnName">The name of the column for which to get the
		/// unit of measure provider.</param>
		/// <returns>The object that will provide unit of measure
		/// information.</returns>
		public override BusinessObject GetUnitOfMeasureProvider(string columnName)
		{
			// The prefix test covers Quantity1 to Quantity3, QuantityTotal and all four
			// AveragePayload columns, whose units follow the cost item. Distances and speeds fall
			// through to DefaultUnitOfMeasureProvider.
			if (columnName.StartsWith("Quantity") || columnName.StartsWith("AveragePayload"))
			{
				return CostItem;
			}
			return DefaultUnitOfMeasureProvider;
		}

		/// <summary>
		/// Creates a view dependent value based on the given <paramref
		/// name="info"/>, <paramref name="columnValue"/>, and <paramref
		/// name="valueType"/>.
		/// </summary>
		/// <param name="info">The column information for which to create the
		/// view dependent value.</param>
		/// <param name="columnValue">The value of the column.</param>
		/// <param name="valueType">The value type of the value being
		/// created.</param>
		/// <returns>The view dependent value.</returns>
		protected override IViewDependentValue CreateViewDependentValue(ColumnInfo info, double columnValue,
			ViewDependentValueType valueType)
		{
			string columnName = info.mColumnName;
			// Uses the same prefix rule as GetUnitOfMeasureProvider, so a value's object type and
			// its unit provider always agree for a given column name.
			if (columnName.StartsWith("Quantity") || columnName.StartsWith("AveragePayload"))
			{
				// A CostItemQuantity evaluates its UnitOfMeasureProvider on each read, so it
				// follows whatever cost item the calculator has at that moment.
				return new CostItemQuantity(this, columnValue, valueType);
			}
			return base.CreateViewDependentValue(info, columnValue, valueType);
		}

		/// <summary>
		/// Decides whether an employment may have a haul calculator. The employment and its
		/// resource must exist, and the cost item must not be an allocation distribution, an
		/// assembly employment or a merge preview. The resource must be equipment, rented
		/// equipment, or a unique resource employed hourly. The cost item is dereferenced once the
		/// resource check passes, so it must be non-null for any employment that has a resource.
		/// </summary>
		public static bool IsSupported(Employment employment)
		{
			return (employment != null && employment.Resource != null &&
				!employment.CostItem.IsAllocationDistribution && !employment.CostItem.IsCostItemAssemblyEmployment &&
				!employment.CostItem.IsMergePreview && (employment.Resource is EquipmentResource ||
				employment.Resource is RentedEquipmentResource || (employment.Resource is UniqueResource &&
				employment.IsHourly)));
		}

		/// <summary>
		/// Refreshes the columns copied from the cost item; a null e is treated as every column
		/// having changed. Only the groups named in e are rewritten, and the calculator is marked
		/// dirty only if at least one group was.
		/// </summary>
		internal void HandleCostItemUpdated(BusinessObjectUpdatedEventArgs e)
		{
			bool calculate = false;
			try
			{
				Factory.BeginBatchOperation(mJob);

				if (e == null || e.Contains("TakeOffQuantity"))
				{
					// Unlike Init, this split keeps the current RouteScale percentages and writes
					// the three quantities directly, without SetQuantities recomputing scales or
					// loads. For example, a take-off quantity of 2000 with scales 60, 40, 0 gives
					// 1200, 800 and 0.
					double quantity = CostItem.TakeOffQuantity.StoredValue;
					SetColumnValueDirect("QuantityTotal",
						CreateViewDependentValue("QuantityTotal", quantity, ViewDependentValueType.Stored));
					SetColumnValueDirect("Quantity1",
						CreateViewDependentValue("Quantity1", quantity * RouteScale1 / 100.0, ViewDependentValueType.Stored));
					SetColumnValueDirect("Quantity2",
						CreateViewDependentValue("Quantity2", quantity * RouteScale2 / 100.0, ViewDependentValueType.Stored));
					SetColumnValueDirect("Quantity3",
						CreateViewDependentValue("Quantity3", quantity * RouteScale3 / 100.0, ViewDependentValueType.Stored));
					calculate = true;
				}
				if (e == null || e.Contains("Hours"))
				{
					// The cost item's hours become the duration that quantity mode divides hauler
					// hours by.
					SetColumnValueDirect("TotalDurationTotal", CostItem.Hours);
					calculate = true;
				}
				if (e == null || e.Contains("HoursPerShift"))
				{
					// Recalculate does not read HoursPerShift; the column only mirrors the cost
					// item.
					SetColumnValueDirect("HoursPerShift", CostItem.HoursPerShift);
					calculate = true;
				}
				// The batch opened above is still in progress, so SetCalculatorDirty hands the
				// work to the factory rather than recalculating here.
				if (calculate)
				{
					SetCalculatorDirty();
				}
			}
			finally
			{
				Factory.EndBatchOperation(mJob);
			}
		}

		/// <summary>
		/// Rebuilds every derived column from the inputs in dependency order: loads, cycle times,
		/// hauler hours, Totals, then either concurrent haulers or durations. Later steps read the
		/// columns that earlier steps just wrote, so this order must be kept.
		/// </summary>
		public void Recalculate()
		{
			// Loads per route are quantity over payload; for example, 1000 over 20 gives 50. These
			// overwrite any value set through the TotalLoads setters.
			SetColumnValueDirect("TotalLoads1", GetGoodValue(Quantity1 / AveragePayload1));
			SetColumnValueDirect("TotalLoads2", GetGoodValue(Quantity2 / AveragePayload2));
			SetColumnValueDirect("TotalLoads3", GetGoodValue(Quantity3 / AveragePayload3));

			// A plugged cycle time was entered through the CycleTime setter and is kept. Otherwise
			// it is load time plus dump time plus the full and empty travel terms, each distance
			// over speed times 60. For example, load 3, distance 5, full speed 20, dump 2 and
			// empty speed 30 give 3 + 15 + 2 + 10 = 30.
			if (!IsCycleTimePlugged1)
			{
				SetColumnValueDirect("CycleTime1",
					GetGoodValue(LoadTime1 + HaulDistance1 / TravelSpeedFull1 * 60.0 +
									DumpTime1 + HaulDistance1 / TravelSpeedEmpty1 * 60.0));
			}
			if (!IsCycleTimePlugged2)
			{
				SetColumnValueDirect("CycleTime2",
					GetGoodValue(LoadTime2 + HaulDistance2 / TravelSpeedFull2 * 60.0 +
									DumpTime2 + HaulDistance2 / TravelSpeedEmpty2 * 60.0));
			}
			if (!IsCycleTimePlugged3)
			{
				SetColumnValueDirect("CycleTime3",
					GetGoodValue(LoadTime3 + HaulDistance3 / TravelSpeedFull3 * 60.0 +
									DumpTime3 + HaulDistance3 / TravelSpeedEmpty3 * 60.0));
			}

			// Hauler hours multiply cycle time by loads, then divide by the efficiency percentage
			// and by 60, undoing the factor applied to travel. For example, cycle 30, loads 50 and
			// efficiency 80 give 30 × 50 × 100 / 80 / 60 = 31.25.
			SetColumnValueDirect("HaulerHours1",
				GetGoodValue(CycleTime1 * TotalLoads1 * 100.0 / WorkEfficiency1 / 60.0));
			SetColumnValueDirect("HaulerHours2",
				GetGoodValue(CycleTime2 * TotalLoads2 * 100.0 / WorkEfficiency2 / 60.0));
			SetColumnValueDirect("HaulerHours3",
				GetGoodValue(CycleTime3 * TotalLoads3 * 100.0 / WorkEfficiency3 / 60.0));

			// Distances, payloads, times, speeds and efficiencies are averaged over the routes,
			// weighted by the RouteScale percentages. For example, distances 5 and 10 with scales
			// 60 and 40 give (300 + 400) / 100 = 7.
			SetColumnValueDirect("HaulDistanceTotal", (HaulDistance1 * RouteScale1 + HaulDistance2 * RouteScale2 +
				HaulDistance3 * RouteScale3) / 100.0);
			SetColumnValueDirect("AveragePayloadTotal", (AveragePayload1 * RouteScale1 + AveragePayload2 * RouteScale2 +
				AveragePayload3 * RouteScale3) / 100.0);
			// Loads, and hauler hours below, add up across routes, so their Totals are plain sums.
			SetColumnValueDirect("TotalLoadsTotal", TotalLoads1 + TotalLoads2 + TotalLoads3);
			SetColumnValueDirect("LoadTimeTotal", (LoadTime1 * RouteScale1 + LoadTime2 * RouteScale2 +
				LoadTime3 * RouteScale3) / 100.0);
			SetColumnValueDirect("TravelSpeedFullTotal", (TravelSpeedFull1 * RouteScale1 + TravelSpeedFull2 * RouteScale2 +
				TravelSpeedFull3 * RouteScale3) / 100.0);
			SetColumnValueDirect("DumpTimeTotal", (DumpTime1 * RouteScale1 + DumpTime2 * RouteScale2 +
				DumpTime3 * RouteScale3) / 100.0);
			SetColumnValueDirect("TravelSpeedEmptyTotal", (TravelSpeedEmpty1 * RouteScale1 +
				TravelSpeedEmpty2 * RouteScale2 + TravelSpeedEmpty3 * RouteScale3) / 100.0);
			SetColumnValueDirect("CycleTimeTotal", (CycleTime1 * RouteScale1 + CycleTime2 * RouteScale2 +
				CycleTime3 * RouteScale3) / 100.0);
			SetColumnValueDirect("WorkEfficiencyTotal", (WorkEfficiency1 * RouteScale1 + WorkEfficiency2 * RouteScale2 +
				WorkEfficiency3 * RouteScale3) / 100.0);
			SetColumnValueDirect("HaulerHoursTotal", HaulerHours1 + HaulerHours2 + HaulerHours3);

			// Quantity mode is checked first, so it wins if both flags are set; if neither is set,
			// the crew and duration columns keep their old values. Each route's haulers are its
			// hours over the total duration; for example, 31.25 hours over 25 gives 1.25.
			if (IsQuantityMode)
			{
				SetColumnValueDirect("TotalDuration1", 0);
				SetColumnValueDirect("TotalDuration2", 0);
				SetColumnValueDirect("TotalDuration3", 0);
				SetColumnValueDirect("ConcurrentHaulers1", GetGoodValue(HaulerHours1 / TotalDurationTotal));
				SetColumnValueDirect("ConcurrentHaulers2", GetGoodValue(HaulerHours2 / TotalDurationTotal));
				SetColumnValueDirect("ConcurrentHaulers3", GetGoodValue(HaulerHours3 / TotalDurationTotal));
				SetColumnValueDirect("ConcurrentHaulersTotal",
					ConcurrentHaulers1 + ConcurrentHaulers2 + ConcurrentHaulers3);
			}
			else if (IsDurationMode)
			{
				// Duration mode instead spreads each route's hours over the fixed crew size, for
				// example 31.25 hours over 5 haulers gives 6.25. TotalDurationTotal then becomes
				// the sum of the three route durations.
				SetColumnValueDirect("ConcurrentHaulers1", 0);
				SetColumnValueDirect("ConcurrentHaulers2", 0);
				SetColumnValueDirect("ConcurrentHaulers3", 0);
				SetColumnValueDirect("TotalDuration1", GetGoodValue(HaulerHours1 / ConcurrentHaulersTotal));
				SetColumnValueDirect("TotalDuration2", GetGoodValue(HaulerHours2 / ConcurrentHaulersTotal));
				SetColumnValueDirect("TotalDuration3", GetGoodValue(HaulerHours3 / ConcurrentHaulersTotal));
				SetColumnValueDirect("TotalDurationTotal",
					TotalDuration1 + TotalDuration2 + TotalDuration3);
			}
		}

		/// <summary>
		/// Recalculation entry point for the setters. While the factory has a batch open on this
		/// job, the calculator is handed to the factory's SetCalculatorDirty, so writes inside a
		/// batch do not each recalculate here. Outside a batch, Recalculate runs at once.
		/// </summary>
		public void SetCalculatorDirty()
		{
			if (Factory.IsBatchOperationInProgress(mJob))
			{
				((HaulCalculatorFactory)Factory).SetCalculatorDirty(this);
			}
			else
			{
				Recalculate();
			}
		}

		/// <summary>
		/// Gets/sets the <see cref="Job"/>'s <see cref="Employment"/>'s
		/// unique identifier of this haul calculator's parent.
		/// </summary>
		[DatabaseColumn("ResourceEmploymentUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.CostItemServices.EmploymentFactory",
			IsUnique = true, IsOwner = true)]
		public Guid ResourceEmploymentUID
		{
			get { return GetColumnGuid("ResourceEmploymentUID"); }
			// Changing the UID makes the Employment property reload its cache on the next read.
			set { SetColumnValueDirect("ResourceEmploymentUID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Gets the value of the <see cref="Job"/>'s <see cref="Employment"/>
		/// column.
		/// </summary>
		public Employment Employment
		{
			get
			{
				// The cache is reused only while its UID matches the column. An empty UID skips
				// the lookup, so whatever is cached (null on a fresh object) is returned.
				if (mEmployment == null ||
					!mEmployment.UID.Equals(ResourceEmploymentUID))
				{
					if (!ResourceEmploymentUID.Equals(Guid.Empty))
					{
						mEmployment = EmploymentFactory.GetFactory().GetEmployment(mJob, ResourceEmploymentUID);
					}
				}
				return mEmployment;
			}
		}

		public CostItem CostItem
		{
			// Reading Employment refreshes mEmployment first, so the field is current when its
			// CostItem is taken.
			get { return (Employment == null ? null : mEmployment.CostItem); }
		}

		/// <summary>
		/// Gets/sets the value of the <see cref="Job"/>'s <see
		/// cref="UnitOfMeasure"/> column.
		/// </summary>
		[DatabaseColumn("UnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory",
			IsUnitOfMeasureColumn = true)]
		public override Guid UnitOfMeasureUID
		{
			get { return GetColumnGuid("UnitOfMeasureUID"); }
			// This unit serves the distance and speed columns. Changes that arrive through the
			// data column event are limited to Length units by PreProcessDataColumnEvent.
			set { SetColumnValueDirect("UnitOfMeasureUID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Gets/sets the value of the <see cref="Job"/>'s <see
		/// cref="UnitOfMeasure"/> column.
		/// </summary>
		[DatabaseColumn("AlternateUnitOfMeasureUID", SqlDbType.UniqueIdentifier, 16,
			FactoryName = "TalvoNix.UnitConversionServices.UnitOfMeasureFactory")]
		public override Guid AlternateUnitOfMeasureUID
		{
			get { return GetColumnGuid("AlternateUnitOfMeasureUID"); }
			set { SetColumnValueDirect("AlternateUnitOfMeasureUID", ConvertGuid(value)); }
		}

		/// <summary>
		/// Gets/sets the route scale.
		/// </summary>
		[DatabaseColumn("RouteScale1", SqlDbType.Float, 8)]
		public double RouteScale1
		{
			// Share of QuantityTotal on route 1, in percent. SetQuantities overwrites the three
			// scales from the quantities, and Recalculate uses them as weights for the Totals.
			get { return GetColumnDouble("RouteScale1"); }
			set { SetColumnValueDirect("RouteScale1", value); }
		}

		/// <summary>
		/// Gets/sets the route scale.
		/// </summary>
		[DatabaseColumn("RouteScale2", SqlDbType.Float, 8)]
		public double RouteScale2
		{
			get { return GetColumnDouble("RouteScale2"); }
			set { SetColumnValueDirect("RouteScale2", value); }
		}

		/// <summary>
		/// Gets/sets the route scale.
		/// </summary>
		[DatabaseColumn("RouteScale3", SqlDbType.Float, 8)]
		public double RouteScale3
		{
			get { return GetColumnDouble("RouteScale3"); }
			set { SetColumnValueDirect("RouteScale3", value); }
		}

		/// <summary>
		/// Gets/sets the quantity.
		/// </summary>
		[DatabaseColumn("Quantity1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("Quantity1", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity1
		{
			get { return GetColumnQuantity("Quantity1"); }
			// Writes go through SetQuantity, which rebuilds all three quantities, the route scales
			// and the loads together. The dirty call follows whether or not the value differed
			// from the old one.
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Index 0 puts the new value in route 1's slot.
					SetQuantity(0, value);

					SetCalculatorDirty();
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the quantity.
		/// </summary>
		[DatabaseColumn("Quantity2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("Quantity2", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity2
		{
			get { return GetColumnQuantity("Quantity2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Index 1 puts the new value in route 2's slot.
					SetQuantity(1, value);

					SetCalculatorDirty();
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the quantity.
		/// </summary>
		[DatabaseColumn("Quantity3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("Quantity3", ViewDependency.UnitOfMeasure)]
		public Quantity Quantity3
		{
			get { return GetColumnQuantity("Quantity3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Index 2 puts the new value in route 3's slot.
					SetQuantity(2, value);

					SetCalculatorDirty();
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the quantity.
		/// </summary>
		[DatabaseColumn("QuantityTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("QuantityTotal", ViewDependency.UnitOfMeasure)]
		public Quantity QuantityTotal
		{
			get { return GetColumnQuantity("QuantityTotal"); }
			// Marked IsReadOnly. Its value comes from the cost item's take-off quantity in Init
			// and HandleCostItemUpdated, and SetQuantities and Recalculate divide by it.
			set { SetColumnValueDirect("QuantityTotal", value); }
		}

		/// <summary>
		/// Gets/sets the haul distance.
		/// </summary>
		[DatabaseColumn("HaulDistance1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("HaulDistance1", ViewDependency.UnitOfMeasure)]
		public Quantity HaulDistance1
		{
			get { return GetColumnQuantity("HaulDistance1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// A changed input of the cycle-time formula unplugs route 1, so the next
					// Recalculate replaces any entered cycle time with the computed one. Nothing
					// else happens when SetColumnValueDirect returns false.
					if (SetColumnValueDirect("HaulDistance1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the haul distance.
		/// </summary>
		[DatabaseColumn("HaulDistance2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("HaulDistance2", ViewDependency.UnitOfMeasure)]
		public Quantity HaulDistance2
		{
			get { return GetColumnQuantity("HaulDistance2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// The same unplug rule applies to route 2.
					if (SetColumnValueDirect("HaulDistance2", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged2", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the haul distance.
		/// </summary>
		[DatabaseColumn("HaulDistance3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("HaulDistance3", ViewDependency.UnitOfMeasure)]
		public Quantity HaulDistance3
		{
			get { return GetColumnQuantity("HaulDistance3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// The same unplug rule applies to route 3.
					if (SetColumnValueDirect("HaulDistance3", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged3", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the haul distance.
		/// </summary>
		[DatabaseColumn("HaulDistanceTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("HaulDistanceTotal", ViewDependency.UnitOfMeasure)]
		public Quantity HaulDistanceTotal
		{
			// Filled by Recalculate as the route-weighted average distance.
			get { return GetColumnQuantity("HaulDistanceTotal"); }
			set { SetColumnValueDirect("HaulDistanceTotal", value); }
		}

		/// <summary>
		/// Gets/sets the average payload.
		/// </summary>
		[DatabaseColumn("AveragePayload1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("AveragePayload1", ViewDependency.UnitOfMeasure)]
		public Quantity AveragePayload1
		{
			get { return GetColumnQuantity("AveragePayload1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Route 1 loads are refreshed at once from the new payload before the full
					// recalculation; for example, 1000 over 25 gives 40.
					if (SetColumnValueDirect("AveragePayload1", value))
					{
						SetColumnValueDirect("TotalLoads1", GetGoodValue(Quantity1 / AveragePayload1));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the average payload.
		/// </summary>
		[DatabaseColumn("AveragePayload2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("AveragePayload2", ViewDependency.UnitOfMeasure)]
		public Quantity AveragePayload2
		{
			get { return GetColumnQuantity("AveragePayload2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Route 2 loads are refreshed immediately from the new payload.
					if (SetColumnValueDirect("AveragePayload2", value))
					{
						SetColumnValueDirect("TotalLoads2", GetGoodValue(Quantity2 / AveragePayload2));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the average payload.
		/// </summary>
		[DatabaseColumn("AveragePayload3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("AveragePayload3", ViewDependency.UnitOfMeasure)]
		public Quantity AveragePayload3
		{
			get { return GetColumnQuantity("AveragePayload3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Route 3 loads are refreshed immediately from the new payload.
					if (SetColumnValueDirect("AveragePayload3", value))
					{
						SetColumnValueDirect("TotalLoads3", GetGoodValue(Quantity3 / AveragePayload3));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the average payload.
		/// </summary>
		[DatabaseColumn("AveragePayloadTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Quantity)]
		[ViewDependentColumn("AveragePayloadTotal", ViewDependency.UnitOfMeasure)]
		public Quantity AveragePayloadTotal
		{
			// Filled by Recalculate as the route-weighted payload; CloneTo resets it to zero when
			// the clone's unit type changes.
			get { return GetColumnQuantity("AveragePayloadTotal"); }
			set { SetColumnValueDirect("AveragePayloadTotal", value); }
		}

		/// <summary>
		/// Gets/sets the total number of loads.
		/// </summary>
		[DatabaseColumn("TotalLoads1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalLoads1
		{
			get { return GetColumnDouble("TotalLoads1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// A value set here triggers a recalculation, but Recalculate's first step
					// recomputes TotalLoads1 from quantity over payload.
					if (SetColumnValueDirect("TotalLoads1", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the total number of loads.
		/// </summary>
		[DatabaseColumn("TotalLoads2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalLoads2
		{
			get { return GetColumnDouble("TotalLoads2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TotalLoads2", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the total number of loads.
		/// </summary>
		[DatabaseColumn("TotalLoads3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalLoads3
		{
			get { return GetColumnDouble("TotalLoads3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TotalLoads3", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the total number of loads.
		/// </summary>
		[DatabaseColumn("TotalLoadsTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalLoadsTotal
		{
			// Filled by Recalculate as the sum of the three routes' loads.
			get { return GetColumnDouble("TotalLoadsTotal"); }
			set { SetColumnValueDirect("TotalLoadsTotal", value); }
		}

		/// <summary>
		/// Gets/sets the load time.
		/// </summary>
		[DatabaseColumn("LoadTime1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double LoadTime1
		{
			get { return GetColumnDouble("LoadTime1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Load time is part of route 1's cycle time, so changing it unplugs that
					// route.
					if (SetColumnValueDirect("LoadTime1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the load time.
		/// </summary>
		[DatabaseColumn("LoadTime2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double LoadTime2
		{
			get { return GetColumnDouble("LoadTime2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Load time feeds route 2's cycle time, so changing it unplugs that route.
					if (SetColumnValueDirect("LoadTime2", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged2", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the load time.
		/// </summary>
		[DatabaseColumn("LoadTime3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double LoadTime3
		{
			get { return GetColumnDouble("LoadTime3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Load time feeds route 3's cycle time, so changing it unplugs that route.
					if (SetColumnValueDirect("LoadTime3", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged3", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the load time.
		/// </summary>
		[DatabaseColumn("LoadTimeTotal", SqlDbType.Float, 8,
			IsReadOnly = true, DecimalPrecision = DecimalPrecision.Calculated)]
		public double LoadTimeTotal
		{
			get { return GetColumnDouble("LoadTimeTotal"); }
			set { SetColumnValueDirect("LoadTimeTotal", value); }
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedFull1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedFull1", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedFull1
		{
			get { return GetColumnQuantity("TravelSpeedFull1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Full travel speed divides the haul distance in route 1's cycle time, so
					// changing it unplugs that route.
					if (SetColumnValueDirect("TravelSpeedFull1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedFull2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedFull2", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedFull2
		{
			get { return GetColumnQuantity("TravelSpeedFull2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TravelSpeedFull2", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged2", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedFull3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedFull3", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedFull3
		{
			get { return GetColumnQuantity("TravelSpeedFull3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TravelSpeedFull3", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged3", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedFullTotal", SqlDbType.Float, 8,
			DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedFullTotal", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedFullTotal
		{
			// Unlike most Total columns, this one is not marked IsReadOnly, yet Recalculate still
			// overwrites it with the weighted average.
			get { return GetColumnQuantity("TravelSpeedFullTotal"); }
			set { SetColumnValueDirect("TravelSpeedFullTotal", value); }
		}

		/// <summary>
		/// Gets/sets the dump time.
		/// </summary>
		[DatabaseColumn("DumpTime1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double DumpTime1
		{
			get { return GetColumnDouble("DumpTime1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Dump time is part of route 1's cycle time, so changing it unplugs that
					// route.
					if (SetColumnValueDirect("DumpTime1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the dump time.
		/// </summary>
		[DatabaseColumn("DumpTime2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double DumpTime2
		{
			get { return GetColumnDouble("DumpTime2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("DumpTime2", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged2", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the dump time.
		/// </summary>
		[DatabaseColumn("DumpTime3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double DumpTime3
		{
			get { return GetColumnDouble("DumpTime3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("DumpTime3", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged3", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the dump time.
		/// </summary>
		[DatabaseColumn("DumpTimeTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double DumpTimeTotal
		{
			get { return GetColumnDouble("DumpTimeTotal"); }
			set { SetColumnValueDirect("DumpTimeTotal", value); }
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedEmpty1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedEmpty1", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedEmpty1
		{
			get { return GetColumnQuantity("TravelSpeedEmpty1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Empty travel speed divides the haul distance for the return leg of route 1,
					// so changing it unplugs that route.
					if (SetColumnValueDirect("TravelSpeedEmpty1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedEmpty2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedEmpty2", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedEmpty2
		{
			get { return GetColumnQuantity("TravelSpeedEmpty2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TravelSpeedEmpty2", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged2", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedEmpty3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedEmpty3", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedEmpty3
		{
			get { return GetColumnQuantity("TravelSpeedEmpty3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TravelSpeedEmpty3", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged3", false);

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the travel speed.
		/// </summary>
		[DatabaseColumn("TravelSpeedEmptyTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		[ViewDependentColumn("TravelSpeedEmptyTotal", ViewDependency.UnitOfMeasure)]
		public Quantity TravelSpeedEmptyTotal
		{
			get { return GetColumnQuantity("TravelSpeedEmptyTotal"); }
			set { SetColumnValueDirect("TravelSpeedEmptyTotal", value); }
		}

		/// <summary>
		/// Gets/sets the cycle time.
		/// </summary>
		[DatabaseColumn("CycleTime1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double CycleTime1
		{
			get { return GetColumnDouble("CycleTime1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Entering a cycle time plugs route 1: the flag makes Recalculate keep this
					// value. Load time, distance, both speeds and dump time are zeroed because
					// they no longer feed it.
					if (SetColumnValueDirect("CycleTime1", value))
					{
						SetColumnValueDirect("IsCycleTimePlugged1", true);
						// These inputs are written through SetColumnValueDirect rather than their
						// properties, whose setters would clear the plug flag again.
						SetColumnValueDirect("LoadTime1", 0);
						SetColumnValueDirect("HaulDistance1",
							CreateViewDependentValue("HaulDistance1", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("TravelSpeedFull1",
							CreateViewDependentValue("TravelSpeedFull1", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("DumpTime1", 0);
						SetColumnValueDirect("TravelSpeedEmpty1",
							CreateViewDependentValue("TravelSpeedEmpty1", 0, ViewDependentValueType.Stored));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the cycle time.
		/// </summary>
		[DatabaseColumn("CycleTime2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double CycleTime2
		{
			get { return GetColumnDouble("CycleTime2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("CycleTime2", value))
					{
						// The same plugging applies to route 2.
						SetColumnValueDirect("IsCycleTimePlugged2", true);
						SetColumnValueDirect("LoadTime2", 0);
						SetColumnValueDirect("HaulDistance2",
							CreateViewDependentValue("HaulDistance2", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("TravelSpeedFull2",
							CreateViewDependentValue("TravelSpeedFull2", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("DumpTime2", 0);
						SetColumnValueDirect("TravelSpeedEmpty2",
							CreateViewDependentValue("TravelSpeedEmpty2", 0, ViewDependentValueType.Stored));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the cycle time.
		/// </summary>
		[DatabaseColumn("CycleTime3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double CycleTime3
		{
			get { return GetColumnDouble("CycleTime3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("CycleTime3", value))
					{
						// The same plugging applies to route 3.
						SetColumnValueDirect("IsCycleTimePlugged3", true);
						SetColumnValueDirect("LoadTime3", 0);
						SetColumnValueDirect("HaulDistance3",
							CreateViewDependentValue("HaulDistance3", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("TravelSpeedFull3",
							CreateViewDependentValue("TravelSpeedFull3", 0, ViewDependentValueType.Stored));
						SetColumnValueDirect("DumpTime3", 0);
						SetColumnValueDirect("TravelSpeedEmpty3",
							CreateViewDependentValue("TravelSpeedEmpty3", 0, ViewDependentValueType.Stored));

						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the cycle time.
		/// </summary>
		[DatabaseColumn("CycleTimeTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double CycleTimeTotal
		{
			// Filled by Recalculate as the route-weighted cycle time, including any plugged
			// values.
			get { return GetColumnDouble("CycleTimeTotal"); }
			set { SetColumnValueDirect("CycleTimeTotal", value); }
		}

		/// <summary>
		/// Gets/sets whether or not the cycle time is plugged.
		/// </summary>
		[DatabaseColumn("IsCycleTimePlugged1", SqlDbType.Bit, 1)]
		public bool IsCycleTimePlugged1
		{
			// True while route 1's cycle time was entered directly. The CycleTime1 setter sets it,
			// and a change through any of its five inputs' setters clears it.
			get { return GetColumnBool("IsCycleTimePlugged1"); }
			set { SetColumnValueDirect("IsCycleTimePlugged1", value); }
		}

		/// <summary>
		/// Gets/sets whether or not the cycle time is plugged.
		/// </summary>
		[DatabaseColumn("IsCycleTimePlugged2", SqlDbType.Bit, 1)]
		public bool IsCycleTimePlugged2
		{
			get { return GetColumnBool("IsCycleTimePlugged2"); }
			set { SetColumnValueDirect("IsCycleTimePlugged2", value); }
		}

		/// <summary>
		/// Gets/sets whether or not the cycle time is plugged.
		/// </summary>
		[DatabaseColumn("IsCycleTimePlugged3", SqlDbType.Bit, 1)]
		public bool IsCycleTimePlugged3
		{
			get { return GetColumnBool("IsCycleTimePlugged3"); }
			set { SetColumnValueDirect("IsCycleTimePlugged3", value); }
		}

		/// <summary>
		/// Gets/sets the work efficiency.
		/// </summary>
		[DatabaseColumn("WorkEfficiency1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double WorkEfficiency1
		{
			get { return GetColumnDouble("WorkEfficiency1"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// HaulerHours1 is divided by this percentage, so 50 doubles route 1's hours
					// compared with 100.
					if (SetColumnValueDirect("WorkEfficiency1", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the work efficiency.
		/// </summary>
		[DatabaseColumn("WorkEfficiency2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double WorkEfficiency2
		{
			get { return GetColumnDouble("WorkEfficiency2"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("WorkEfficiency2", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the work efficiency.
		/// </summary>
		[DatabaseColumn("WorkEfficiency3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double WorkEfficiency3
		{
			get { return GetColumnDouble("WorkEfficiency3"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("WorkEfficiency3", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the work efficiency.
		/// </summary>
		[DatabaseColumn("WorkEfficiencyTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double WorkEfficiencyTotal
		{
			get { return GetColumnDouble("WorkEfficiencyTotal"); }
			set { SetColumnValueDirect("WorkEfficiencyTotal", value); }
		}

		/// <summary>
		/// Gets/sets the hauler hours.
		/// </summary>
		[DatabaseColumn("HaulerHours1", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double HaulerHours1
		{
			get { return GetColumnDouble("HaulerHours1"); }
			// Written only by Recalculate; the column is marked IsReadOnly.
			set { SetColumnValueDirect("HaulerHours1", value); }
		}

		/// <summary>
		/// Gets/sets the hauler hours.
		/// </summary>
		[DatabaseColumn("HaulerHours2", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double HaulerHours2
		{
			get { return GetColumnDouble("HaulerHours2"); }
			set { SetColumnValueDirect("HaulerHours2", value); }
		}

		/// <summary>
		/// Gets/sets the hauler hours.
		/// </summary>
		[DatabaseColumn("HaulerHours3", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double HaulerHours3
		{
			get { return GetColumnDouble("HaulerHours3"); }
			set { SetColumnValueDirect("HaulerHours3", value); }
		}

		/// <summary>
		/// Gets/sets the hauler hours.
		/// </summary>
		[DatabaseColumn("HaulerHoursTotal", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double HaulerHoursTotal
		{
			// Sum of the three routes' hauler hours, written by Recalculate.
			get { return GetColumnDouble("HaulerHoursTotal"); }
			set { SetColumnValueDirect("HaulerHoursTotal", value); }
		}

		/// <summary>
		/// Gets/sets the concurrent haulers.
		/// </summary>
		[DatabaseColumn("ConcurrentHaulers1", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double ConcurrentHaulers1
		{
			get { return GetColumnDouble("ConcurrentHaulers1"); }
			// Derived in quantity mode and zeroed in duration mode by Recalculate.
			set { SetColumnValueDirect("ConcurrentHaulers1", value); }
		}

		/// <summary>
		/// Gets/sets the concurrent haulers.
		/// </summary>
		[DatabaseColumn("ConcurrentHaulers2", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double ConcurrentHaulers2
		{
			get { return GetColumnDouble("ConcurrentHaulers2"); }
			set { SetColumnValueDirect("ConcurrentHaulers2", value); }
		}

		/// <summary>
		/// Gets/sets the concurrent haulers.
		/// </summary>
		[DatabaseColumn("ConcurrentHaulers3", SqlDbType.Float, 8, IsReadOnly = true,
			DecimalPrecision = DecimalPrecision.Calculated)]
		public double ConcurrentHaulers3
		{
			get { return GetColumnDouble("ConcurrentHaulers3"); }
			set { SetColumnValueDirect("ConcurrentHaulers3", value); }
		}

		/// <summary>
		/// Gets/sets the concurrent haulers.
		/// </summary>
		[DatabaseColumn("ConcurrentHaulersTotal", SqlDbType.Float, 8,
			EnablingProperty = "IsDurationMode", DecimalPrecision = DecimalPrecision.Calculated)]
		public double ConcurrentHaulersTotal
		{
			get { return GetColumnDouble("ConcurrentHaulersTotal"); }
			// EnablingProperty names IsDurationMode, the mode in which this total is an input. In
			// quantity mode, Recalculate overwrites it with the sum of the route values.
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("ConcurrentHaulersTotal", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets whether or not the haul calculator is in quantity mode.
		/// </summary>
		[DatabaseColumn("IsQuantityMode", SqlDbType.Bit, 1)]
		public bool IsQuantityMode
		{
			get { return GetColumnBool("IsQuantityMode"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					// Switching quantity mode on first reloads TotalDurationTotal from the cost
					// item's Hours, so the divisor is current before recalculating. IsDurationMode
					// is not changed by this setter.
					if (value)
					{
						SetColumnValueDirect("TotalDurationTotal", CostItem.Hours);
					}

					if (SetColumnValueDirect("IsQuantityMode", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets whether or not the haul calculator is in duration mode.
		/// </summary>
		[DatabaseColumn("IsDurationMode", SqlDbType.Bit, 1)]
		public bool IsDurationMode
		{
			get { return GetColumnBool("IsDurationMode"); }
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (value)
					{
						// Switching duration mode on first resets the crew size to the
						// employment's Quantity value. IsQuantityMode is not changed by this
						// setter.
						SetColumnValueDirect("ConcurrentHaulersTotal", Employment.Quantity.Value);
					}

					if (SetColumnValueDirect("IsDurationMode", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Gets/sets the number of work hours per shift.
		/// </summary>
		[DatabaseColumn("HoursPerShift", SqlDbType.Float, 8, IsDatabaseColumn = false, DecimalPrecision = DecimalPrecision.Calculated)]
		public double HoursPerShift
		{
			// Not stored (IsDatabaseColumn = false); Init and HandleCostItemUpdated refresh it
			// from the cost item.
			get { return GetColumnDouble("HoursPerShift"); }
			set { SetColumnValueDirect("HoursPerShift", value); }
		}

		/// <summary>
		/// Gets/sets the total duration.
		/// </summary>
		[DatabaseColumn("TotalDuration1", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalDuration1
		{
			get { return GetColumnDouble("TotalDuration1"); }
			// Derived in duration mode and zeroed in quantity mode by Recalculate.
			set { SetColumnValueDirect("TotalDuration1", value); }
		}

		/// <summary>
		/// Gets/sets the total duration.
		/// </summary>
		[DatabaseColumn("TotalDuration2", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalDuration2
		{
			get { return GetColumnDouble("TotalDuration2"); }
			set { SetColumnValueDirect("TotalDuration2", value); }
		}

		/// <summary>
		/// Gets/sets the total duration.
		/// </summary>
		[DatabaseColumn("TotalDuration3", SqlDbType.Float, 8, DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalDuration3
		{
			get { return GetColumnDouble("TotalDuration3"); }
			set { SetColumnValueDirect("TotalDuration3", value); }
		}

		/// <summary>
		/// Gets/sets the total duration.
		/// </summary>
		[DatabaseColumn("TotalDurationTotal", SqlDbType.Float, 8,
			EnablingProperty = "IsQuantityMode", DecimalPrecision = DecimalPrecision.Calculated)]
		public double TotalDurationTotal
		{
			get { return GetColumnDouble("TotalDurationTotal"); }
			// EnablingProperty names IsQuantityMode, where this total divides each route's hauler
			// hours. In duration mode, Recalculate overwrites it with the sum of the route
			// durations.
			set
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					if (SetColumnValueDirect("TotalDurationTotal", value))
					{
						SetCalculatorDirty();
					}
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Not stored (IsDatabaseColumn = false); Init copies it from the employment's resource.
		/// </summary>
		[DatabaseColumn("ResourceCode", SqlDbType.NVarChar, 30, IsDatabaseColumn = false)]
		public string ResourceCode
		{
			get { return GetColumnString("ResourceCode"); }
			set { SetColumnValueDirect("ResourceCode", value); }
		}

		/// <summary>
		/// Builds the three route quantities with the new value at index and the current stored
		/// values elsewhere. For example, index 1 with 300 and current 600, 400, 0 gives 600, 300,
		/// 0. Callers in this class pass only 0, 1 or 2.
		/// </summary>
		private void SetQuantity(int index, Quantity value)
		{
			double[] quantities = new double[3];
			switch (index)
			{
				case 0:
				{
					quantities[0] = value.StoredValue;
					quantities[1] = Quantity2.StoredValue;
					quantities[2] = Quantity3.StoredValue;
					break;
				}
				case 1:
				{
					quantities[0] = Quantity1.StoredValue;
					quantities[1] = value.StoredValue;
					quantities[2] = Quantity3.StoredValue;
					break;
				}
				case 2:
				{
					quantities[0] = Quantity1.StoredValue;
					quantities[1] = Quantity2.StoredValue;
					quantities[2] = value.StoredValue;
					break;
				}
			}

			// The index, the three values and QuantityTotal go to
			// JobValidationUtilities.ValidateValues before any column is written.
			JobValidationUtilities.ValidateValues(index, quantities, QuantityTotal.StoredValue);
			SetQuantities(quantities);
		}

		/// <summary>
		/// Writes the three route quantities and derives from them the route percentages and loads.
		/// A null array or one whose length is not 3 is ignored. For example, 300, 700, 0 of a
		/// total of 1000 gives scales 30, 70, 0, and with a payload of 20 route 1 gets 15 loads.
		/// </summary>
		private void SetQuantities(double[] quantities)
		{
			if (quantities != null && quantities.Length == 3)
			{
				try
				{
					Factory.BeginBatchOperation(mJob);

					SetColumnValueDirect("Quantity1",
						CreateViewDependentValue("Quantity1", quantities[0], ViewDependentValueType.Stored));
					SetColumnValueDirect("Quantity2",
						CreateViewDependentValue("Quantity2", quantities[1], ViewDependentValueType.Stored));
					SetColumnValueDirect("Quantity3",
						CreateViewDependentValue("Quantity3", quantities[2], ViewDependentValueType.Stored));
					// Scales are computed from the quantities just written, so they must come
					// after those writes, and QuantityTotal has to be set beforehand.
					SetColumnValueDirect("RouteScale1", GetGoodValue(Quantity1 * 100.0 / QuantityTotal));
					SetColumnValueDirect("RouteScale2", GetGoodValue(Quantity2 * 100.0 / QuantityTotal));
					SetColumnValueDirect("RouteScale3", GetGoodValue(Quantity3 * 100.0 / QuantityTotal));
					// Loads are refreshed here as well, so the quantity setters leave loads
					// consistent even before Recalculate runs.
					SetColumnValueDirect("TotalLoads1", GetGoodValue(Quantity1 / AveragePayload1));
					SetColumnValueDirect("TotalLoads2", GetGoodValue(Quantity2 / AveragePayload2));
					SetColumnValueDirect("TotalLoads3", GetGoodValue(Quantity3 / AveragePayload3));
				}
				finally
				{
					Factory.EndBatchOperation(mJob);
				}
			}
		}

		private bool IsCostItemDrivenColumn(string columnName)
		{
			return (columnName.StartsWith("Quantity") || columnName.StartsWith("AveragePayload"));
		}

		public override bool UseSnapshots
		{
			// Turns on the BusinessObject snapshot mechanism for this object; CacheValues and
			// StoreCachedValues add nothing to it.
			get { return true; }
		}

		/// <summary>
		/// Restores every column the factory lists from the snapshot's value array, found through
		/// the factory's column-name-to-index map. It then discards the snapshot and drops the
		/// collection once it is empty. An unknown id or a snapshot without values does nothing.
		/// </summary>
		protected override void RestoreSnapshotEx(Guid snapshotId)
		{
			if (Snapshots != null)
			{
				Snapshot snapshot = (Snapshot)Snapshots[snapshotId];
				if (snapshot != null && snapshot.mColumnValues != null)
				{
					mFactory.BeginBatchOperation(mJob);

					foreach (ColumnInfo info in mFactory.ColumnInfos)
					{
						// Values are written directly, so setter side effects such as unplugging,
						// load refreshes or dirty marking do not run during the restore.
						SetColumnValueDirect(info.mColumnName,
							((object[])snapshot.mColumnValues)[(int)mFactory.mColumnValueIndices[info.mColumnName]]);
					}

					Snapshots.Remove(snapshotId);
					if (Snapshots.Count == 0)
					{
						Snapshots = null;
					}

					mFactory.EndBatchOperation(mJob);
				}
			}
		}

		/// <summary>
		/// Screens edits before they reach a column. A unit of measure must exist and be a Length
		/// unit, and a route quantity may not exceed QuantityTotal. Returning false with an error
		/// in validationResult rejects the value; everything else goes to the base class.
		/// </summary>
		public override bool PreProcessDataColumnEvent(string columnName, InputSource inputSource,
			ref object proposedValue, ref ValidationResult validationResult)
		{
			if (columnName == "UnitOfMeasureUID")
			{
				Guid newUnitOfMeasureUID = (Guid)proposedValue;
				UnitOfMeasure unitOfMeasure = null;
				// An empty GUID skips the lookup, leaving unitOfMeasure null so the change is
				// rejected.
				if (newUnitOfMeasureUID != Guid.Empty)
				{
					unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure(mJob,
						newUnitOfMeasureUID);
				}
				if (unitOfMeasure == null || !unitOfMeasure.MeasurementType.Name.Equals(
					"Length"))
				{
					validationResult.AddError(columnName, ToString(), UIContent.UnitOfMeasure,
						UIContent.HaulCalculatorValidateUnitOfMeasureLength);
					return false;
				}
			}
			else if (columnName == "Quantity1" || columnName == "Quantity2" ||
				columnName == "Quantity3")
			{
				// Each route is compared alone against the total, so 1200 of a total of 1000 is
				// refused; the sum of the three routes is not checked here.
				if ((Quantity)proposedValue > QuantityTotal)
				{
					validationResult.AddError(columnName, ToString(), columnName,
						UIContent.HaulCalculatorValidateQuantityTotal);
					return false;
				}
			}
			return base.PreProcessDataColumnEvent(columnName, inputSource, ref proposedValue, ref validationResult);
		}

		public override Filter GetValidChoicesFilter(ColumnInfo columnInfo)
		{
			// For the unit column, the choices are limited to units whose MeasurementTypeUID is
			// the Length type's UID, in line with the check in PreProcessDataColumnEvent.
			if (columnInfo == mFactory.UnitOfMeasureColumnInfo)
			{
				Filter filter = new Filter();

				Condition condition = new Condition(filter, "MeasurementTypeUID",
					Condition.OperatorType.EQUAL,
					MeasurementTypeFactory.GetFactory().GetMeasurementType(mJob, "Length").UID);
				condition.IsLiteral = true;
				filter.AddCondition(condition);

				return filter;
			}
			return base.GetValidChoicesFilter(columnInfo);
		}

		/// <summary>
		/// Checks to see if it is okay to ask about changing the unit of
		/// measure, which is the case when any distance or speed is not zero.
		/// </summary>
		public override bool IsOkToAskWhenChangingUnitOfMeasure
		{
			get
			{
				// Only distance and speed columns count, because they are the columns that use
				// this calculator's unit; quantities and payloads follow the cost item's unit.
				return (!IsZero(HaulDistance1) || !IsZero(HaulDistance2) || !IsZero(HaulDistance3) ||
					!IsZero(HaulDistanceTotal) || !IsZero(TravelSpeedEmpty1) || !IsZero(TravelSpeedEmpty2) ||
					!IsZero(TravelSpeedEmpty3) || !IsZero(TravelSpeedEmptyTotal) || !IsZero(TravelSpeedFull1) ||
					!IsZero(TravelSpeedFull2) || !IsZero(TravelSpeedFull3) || !IsZero(TravelSpeedFullTotal));
			}
		}

		/// <summary>
		/// A Quantity whose unit comes from the parent calculator's cost item rather than from the
		/// calculator itself. It is serializable, and the protected constructor serves
		/// deserialization.
		/// </summary>
		[Serializable]
		private class CostItemQuantity : Quantity
		{
			public CostItemQuantity(HaulCalculator calculator, double value, ViewDependentValueType valueType)
				: base(calculator, value, valueType)
			{
			}

			protected CostItemQuantity(SerializationInfo info, StreamingContext context)
				: base(info, context)
			{
			}

			protected override BusinessObject UnitOfMeasureProvider
			{
				// Evaluated on each read, so it follows the calculator's current CostItem; a
				// parent that is not a HaulCalculator yields null.
				get { return (!(ParentObject is HaulCalculator) ? null : ((HaulCalculator)ParentObject).CostItem); }
			}
		}
	}
}
