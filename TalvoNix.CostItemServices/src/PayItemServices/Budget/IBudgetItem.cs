/*
 * Describes a budget line: identity and codes, account, currency and units of measure, deletion
 * and change eligibility, current quantity, man-hours and total cost, and the deltas of these
 * against the budget. Cost figures are read per int index, and the cost delta comes back as an
 * array.
 */
using System;

using TalvoNix.JobServices;

namespace TalvoNix.PayItemServices.Budget
{
    public interface IBudgetItem
    {
        Guid UID { get; }

        string Description { get; }

        string WbsCode { get; }

        string PhaseCode { get; }

        string HiddenSort { get; }

        Guid AccountUID { get; }

        string AccountCode { get; }

        Guid CurrencyUID { get; }

        Guid UnitOfMeasureUID { get; }

        Guid AlternateUnitOfMeasureUID { get; }

        bool CanHaveCostChange { get; }

        bool IsDeleted { get; }

        BusinessObject DefaultUnitOfMeasureProvider { get; }

        double GetCurrentTopLevelCategoryTotalCost(int index);

        double GetCurrentTotalCostValue(int index);

        Quantity CurrentQuantity { get; }

        double CurrentManHours { get; }

        double CurrentTotalCost { get; }

        bool GetChangeIsValid(Change change);

        void RequestCalculation();

        Quantity GetCurrentBudgetQuantityDelta();

        double GetCurrentBudgetManHoursDelta();

        double[] GetCurrentBudgetTotalCostDelta();
    }
}
