using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	// ICostItem
	//
	// Every cost item must implement this interface.
	// 
	public interface ICostItem
	{
		/// <summary>
		/// The scale arguments below are expected to be below this count.
		/// </summary>
		int GetNumberOfScales();
		/// <summary>
		/// The returned arrays hold one value per cost category, in the displayed currency.
		/// </summary>
		double[] GetDisplayedTotalCosts(int scale);
		double[] GetDisplayedUnitCosts(int scale);
		ICurrency DisplayedCurrency {get;}
	}
}
