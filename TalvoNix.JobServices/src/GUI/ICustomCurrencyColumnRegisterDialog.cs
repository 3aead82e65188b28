/*
 * Lets a register dialog ask whether a column of a business object holds currency. Implementers
 * must assign all three out parameters on every return, including false.
 */
using TalvoNix.UserInterface;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices.GUI
{
    public interface ICustomCurrencyColumnRegisterDialog
    {
        bool IsCurrencyFormatColumn(BusinessObjectFactory factory, BusinessObject bo, string columnName, out ICurrency currency, out DecimalPrecision precision, out FieldFormat format);
    }
}
