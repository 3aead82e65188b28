using System;
using System.Collections.Generic;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;
using TalvoNix.UnitConversionServices;
using TalvoNix.UserInterface;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Works out an account's calculated quantity (the primary or the secondary one, by column
	/// name) in the account's unit; hasMismatchedUnits tells that utilized units could not be added.
	/// </summary>
	public delegate Quantity CalculateAccountQuantityEventHandler(Account account, UnitOfMeasure accountUnitOfMeasure,
		string accountQuantityColumnName, out bool hasMismatchedUnits);

	/// <summary>
	/// Factory of the accounts of a job (table Accounts).
	/// </summary>
	public class AccountFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.AccountFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly AccountFactory mInstance = new AccountFactory();

		/// <summary>The account code separator, read from the application settings once jobs are opened.</summary>
		private static string mHierarchySeparator;

		/// <summary>
		/// Raised to work out a calculated account quantity from what uses the account (the cost
		/// item services hold the cost items and employments).
		/// </summary>
		public event CalculateAccountQuantityEventHandler CalculateAccountQuantity;

		public static void Initialize()
		{
			mInstance.Init(new Account(), "Accounts");
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}

		/// <summary>Foundation data is edited in the foundation data dialog of the estimate program.</summary>
		public override Type GetRegisterDialogTypeForEditing()
		{
			return Type.GetType("TalvoNix.MainInterface.GUI.FoundationDataDialog, " +
				TalvoNix.CommonStrings.Tokens.FoldersAndFiles.EstimateAssemblyName);
		}

		protected AccountFactory()
		{
		}

		public static AccountFactory GetFactory()
		{
			return mInstance;
		}

		/// <summary>
		/// The character(s) between the levels of account codes (setting AccountHierarchySeparator);
		/// empty when not set. Changing it asks for all jobs to be closed, so it is read again when a
		/// job is loaded.
		/// </summary>
		public static string HierarchySeparator
		{
			get
			{
				if (mHierarchySeparator == null)
				{
					mHierarchySeparator = Utility.AccountHierarchySeparator ?? string.Empty;
				}
				return mHierarchySeparator;
			}
		}

		public override void PostJobLoaded(Job job)
		{
			base.PostJobLoaded(job);
			mHierarchySeparator = null;
		}

		public Account GetAccount(Job job, Guid uid)
		{
			return (Account)GetBusinessObject(job, uid);
		}

		/// <summary>The account with the given code, or null.</summary>
		public Account GetAccount(Job job, string code)
		{
			return (Account)GetBusinessObject(job, "Code", code);
		}

		public Account CreateAccount(Job job, string code)
		{
			return (Account)CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand(code));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateAccount(job, string.Empty);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Account(job, columnValues, this);
		}

		/// <summary>Asks the handlers of CalculateAccountQuantity; null when nobody calculates.</summary>
		internal Quantity OnCalculateAccountQuantity(Account account, UnitOfMeasure unitOfMeasure, string columnName, out bool hasMismatchedUnits)
		{
			hasMismatchedUnits = false;
			CalculateAccountQuantityEventHandler handler = CalculateAccountQuantity;
			return handler == null ? null : handler(account, unitOfMeasure, columnName, out hasMismatchedUnits);
		}

		/// <summary>Stores for every account whether the cost breakdown structure uses it.</summary>
		public void RefreshIsUtilized(Job job)
		{
			HashSet<Guid> utilized = GetAccountUIDsUtilizedByCbs(job);
			foreach (Account account in GetBusinessObjects(job).OfType<Account>())
			{
				account.IsUtilized = utilized.Contains(account.UID);
			}
		}

		/// <summary>
		/// The accounts named by the cost items of the cost breakdown structure (their default
		/// account) and by the employments of those cost items (their account and fuel account).
		/// </summary>
		internal HashSet<Guid> GetAccountUIDsUtilizedByCbs(Job job)
		{
			HashSet<Guid> result = new HashSet<Guid>();
			BusinessObjectFactory costItemFactory = BusinessObjectManager.Instance.GetFactory("CostItems");
			if (costItemFactory == null)
			{
				return result;
			}

			HashSet<Guid> cbsCostItems = new HashSet<Guid>();
			foreach (BusinessObject costItem in costItemFactory.GetBusinessObjects(job).OfType<BusinessObject>())
			{
				if (!costItem.IsDeleted && true.Equals(GetValue(costItem, "IsCBSItem")))
				{
					cbsCostItems.Add(costItem.UID);
					AddGuid(result, GetValue(costItem, "DefaultAccountUID"));
				}
			}

			BusinessObjectFactory employmentFactory = BusinessObjectManager.Instance.GetFactory("ResourceEmployments");
			if (employmentFactory != null)
			{
				foreach (BusinessObject employment in employmentFactory.GetBusinessObjects(job).OfType<BusinessObject>())
				{
					object costItemUid = GetValue(employment, "CostItemUID");
					if (!employment.IsDeleted && costItemUid is Guid && cbsCostItems.Contains((Guid)costItemUid))
					{
						AddGuid(result, GetValue(employment, "AccountUID"));
						AddGuid(result, GetValue(employment, "FuelAccountUID"));
					}
				}
			}
			result.Remove(Guid.Empty);
			return result;
		}

		/// <summary>The value of a column of another part's object (stored or worked out); null without the column.</summary>
		private static object GetValue(BusinessObject businessObject, string columnName)
		{
			ColumnInfo info = businessObject.Factory.GetColumnInfo(columnName);
			return info == null ? null : businessObject.GetPropertyValue(info);
		}

		private static void AddGuid(HashSet<Guid> set, object value)
		{
			if (value is Guid)
			{
				set.Add((Guid)value);
			}
		}

		/// <summary>The job tracking progress items recorded against the account (table ProgressItems).</summary>
		internal static int GetProgressItemCount(Job job, Guid accountUid)
		{
			BusinessObjectFactory progressItemFactory = BusinessObjectManager.Instance.GetFactory("ProgressItems");
			return progressItemFactory == null || progressItemFactory.GetColumnInfo("AccountUID") == null ? 0 :
				progressItemFactory.GetBusinessObjectsCount(job, "AccountUID", accountUid);
		}

		protected class GetCommand : GetBusinessObjectCommand
		{
			public GetCommand(string code)
			{
				mColumnValues["Code"] = code;
			}
		}

		protected class CreateCommand : CreateBusinessObjectCommand
		{
			private readonly Job mJob;
			private readonly string mCode;

			public CreateCommand(Job job, string code)
			{
				mJob = job;
				mCode = code;
			}

			public override BusinessObject NewBusinessObject(BusinessObjectFactory factory)
			{
				return new Account(mJob, mCode, (AccountFactory)factory);
			}
		}
	}
}
