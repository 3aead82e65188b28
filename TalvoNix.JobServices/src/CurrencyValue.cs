using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Conversions of currency dependent values, in the way <see cref="Quantity"/> converts unit of
	/// measure dependent ones: a stored value is in the system base currency, a normal (as
	/// entered) value in the currency of its currency provider, a display value in the provider's
	/// displayed currency. A currency's ConversionRate is what one base unit is worth in it; a
	/// missing currency converts nothing.
	/// </summary>
	public static class CurrencyValue
	{
		private static double GetRate(ICurrency currency)
		{
			return currency != null && currency.ConversionRate > 0 ? currency.ConversionRate : 1.0;
		}

		/// <summary>A stored (base currency) value in the given currency.</summary>
		public static double GetDisplayValue(double storedValue, ICurrency currency)
		{
			return storedValue * GetRate(currency);
		}

		public static double GetStoredValue(double value, BusinessObject currencyProvider, ViewDependentValueType valueType)
		{
			if (value != 0 && currencyProvider != null)
			{
				if (valueType == ViewDependentValueType.Normal)
					value /= GetRate(currencyProvider.Currency);
				else if (valueType == ViewDependentValueType.Display)
					value /= GetRate(currencyProvider.DisplayedCurrency);
			}
			return value;
		}

		/// <summary>A stored (base currency) value in the currency of its provider.</summary>
		public static double GetNormalValue(this double storedValue, BusinessObject currencyProvider)
		{
			return GetNormalValue(storedValue, currencyProvider, ViewDependentValueType.Stored);
		}

		public static double GetNormalValue(this double value, BusinessObject currencyProvider, ViewDependentValueType valueType)
		{
			if (value != 0 && currencyProvider != null && valueType != ViewDependentValueType.Normal)
			{
				value = GetStoredValue(value, currencyProvider, valueType);
				value *= GetRate(currencyProvider.Currency);
			}
			return value;
		}

		/// <summary>A stored value in normal units of measure (Quantity.GetNormalValue).</summary>
		public static double GetNormalValue(this double storedValue, BusinessObject umProvider, bool isUnitValue) { return Quantity.GetNormalValue(storedValue, umProvider, isUnitValue, ViewDependentValueType.Stored); }

		public static double GetDisplayValue(double value, BusinessObject currencyProvider, ViewDependentValueType valueType)
		{
			if (value != 0 && currencyProvider != null && valueType != ViewDependentValueType.Display)
			{
				value = GetStoredValue(value, currencyProvider, valueType);
				value *= GetRate(currencyProvider.DisplayedCurrency);
			}
			return value;
		}
	}
}
