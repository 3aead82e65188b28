using System;

using TalvoNix.JobServices;
using TalvoNix.UnitConversionServices;

namespace TalvoNix.ResourceServices
{
	/// <summary>
	/// A resource can be quoted and awarded to a seller's quote: the quoted amounts are per unit
	/// of the resource; its quantity is its utilization.
	/// </summary>
	public partial class Resource : IQuoteable
	{
		public bool IsAwarded
		{
			get { return AwardeeUID != Guid.Empty; }
		}

		/// <summary>The unit cost of the resource's own costs: the total of scale 1.</summary>
		public UnitQuantity DetailUnitCost
		{
			get { return GetUnitCost(1, 0); }
		}

		/// <summary>A resource has no plug of its own: its unit cost.</summary>
		public UnitQuantity PlugUnitCost
		{
			get { return UnitCost; }
		}

		public double DisplayedDetailUnitCost
		{
			get { return GetDisplayedUnitCostValue(DetailUnitCost); }
		}

		public double DisplayedPlugUnitCost
		{
			get { return GetDisplayedUnitCostValue(PlugUnitCost); }
		}

		public double DisplayedUnitCost
		{
			get { return GetDisplayedUnitCostValue(UnitCost); }
		}

		public bool IsSuspendedInQuotes
		{
			get { return IsSuspended; }
		}

		/// <summary>The quantity a resource is quoted for: its utilization.</summary>
		public Quantity Quantity
		{
			get { return UtilizationCount; }
		}

		public double DisplayedQuantity
		{
			get { return UtilizationCount.DisplayValue; }
		}

		public string QuantityColumnName
		{
			get { return "UtilizationCount"; }
		}

		/// <summary>The minority goal allowance counts towards the DBE goal.</summary>
		public double DbeAllowance
		{
			get { return MinorityGoalAllowance; }
		}

		/// <summary>The job's standard tax, or the resource's own sales tax rate.</summary>
		public double TaxRate
		{
			get { return IsTaxStandard ? mJob.StandardTax : SalesTaxRate; }
		}

		public bool IsAwardable(out string reasonWhyNot)
		{
			reasonWhyNot = null;
			return IsQuoteable;
		}

		public void Award(IQuoteItem quoteItem, Guid currencyUid)
		{
			QuotableObjectUtils.Award(this, quoteItem, currencyUid);
		}

		public void ChangeCurrency(Guid currencyUid)
		{
			if (currencyUid != Guid.Empty && currencyUid != CurrencyUID)
			{
				OriginalCurrencyUID = CurrencyUID;
				if (CurrencyFactory.GetFactory().GetCurrency(mJob, currencyUid) != null)
				{
					CurrencyUID = currencyUid;
				}
			}
		}

		public void RestoreCurrency()
		{
			if (CurrencyFactory.GetFactory().GetCurrency(mJob, OriginalCurrencyUID) != null)
			{
				CurrencyUID = OriginalCurrencyUID;
			}
		}

		public CostSource CostSource
		{
			get { return CostSourceFactory.GetFactory().GetCostSource(mJob, CostSourceUID); }
			set { CostSourceUID = (value == null) ? Guid.Empty : value.UID; }
		}

		public bool HasQuotes
		{
			get { return BusinessObjectManager.Instance.GetFactory("QuoteResourceItems").GetBusinessObjectsCount(mJob, "ItemUID", UID) > 0; }
		}

		public string ItemCode
		{
			get { return Code; }
		}

		/// <summary>Any source that is neither quote nor plug gives the detail unit cost.</summary>
		public UnitQuantity GetUnitCostValue(CostSource costSource)
		{
			if (costSource.IsQuote)
			{
				return QuotedTotal;
			}
			if (costSource.IsPlug)
			{
				return PlugUnitCost;
			}
			return DetailUnitCost;
		}

		#region Tags and user fields as quotes see them (a resource has tags 1-3 and fields 1-10)

		public Guid UserTag1UID => Tag1UID;
		public Guid UserTag2UID => Tag2UID;
		public Guid UserTag3UID => Tag3UID;
		public Guid UserTag4UID => Guid.Empty;
		public Guid UserTag5UID => Guid.Empty;
		public Guid UserTag6UID => Guid.Empty;
		public Guid UserTag7UID => Guid.Empty;
		public Guid UserTag8UID => Guid.Empty;
		public Guid UserTag9UID => Guid.Empty;
		public Guid UserTag10UID => Guid.Empty;
		public Guid UserTag11UID => Guid.Empty;
		public Guid UserTag12UID => Guid.Empty;
		public Guid UserTag13UID => Guid.Empty;
		public Guid UserTag14UID => Guid.Empty;
		public Guid UserTag15UID => Guid.Empty;
		public Guid UserTag16UID => Guid.Empty;
		public Guid UserTag17UID => Guid.Empty;
		public Guid UserTag18UID => Guid.Empty;
		public Guid UserTag19UID => Guid.Empty;
		public Guid UserTag20UID => Guid.Empty;
		public Guid UserTag21UID => Guid.Empty;
		public Guid UserTag22UID => Guid.Empty;
		public Guid UserTag23UID => Guid.Empty;
		public Guid UserTag24UID => Guid.Empty;
		public Guid UserTag25UID => Guid.Empty;
		public string UserDefined1 => UserField1;
		public string UserDefined2 => UserField2;
		public string UserDefined3 => UserField3;
		public string UserDefined4 => UserField4;
		public string UserDefined5 => UserField5;
		public string UserDefined6 => UserField6;
		public string UserDefined7 => UserField7;
		public string UserDefined8 => UserField8;
		public string UserDefined9 => UserField9;
		public string UserDefined10 => UserField10;
		public string UserDefined11 => null;
		public string UserDefined12 => null;
		public string UserDefined13 => null;
		public string UserDefined14 => null;
		public string UserDefined15 => null;

		#endregion
	}
}
