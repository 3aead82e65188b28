/*
 * Holds one timesheet line as a serializable snapshot. It can be built from a timesheet expense
 * detail, for typed expenses with an optional seller contact, or from an employee time entry, for
 * labor or machine hours. Both constructors keep names and codes next to UIDs and convert cost
 * values to as-entered values. The Recreate methods resolve those stored names in a target job.
 * When a "HDLibrary" job is loaded, some fall back to it, cloning the found object into the target
 * job or linking to its counterpart there. A lookup that finds nothing yields Guid.Empty, except
 * the unit of measure, which falls back to the job's each unit.
 */
using System;
using System.Collections;

using TalvoNix.DataAccess ;
using TalvoNix.JobServices ;
using TalvoNix.ResourceServices ;
using TalvoNix.UnitConversionServices;
using TalvoNix.UtilityServices.Configuration ;

namespace TalvoNix.TimesheetServices
{
    [Serializable]
	public class ExpenseInfo
	{
		/// <summary>
		/// Creates three empty user tag slots and a cost array sized by CostCategoryManager, which
		/// UserTag1 to UserTag3, GetCost and SetCost rely on.
		/// </summary>
		public ExpenseInfo ()
		{
			mUserTags       = new UserTagInfo [3] ;
			mCosts          = CostCategoryManager.CreateCostsArray () ;
		}
		
		public ExpenseInfo ( TimesheetExpenseDetail expenseDetail )
		{
			TimesheetExpense expense= expenseDetail.TimesheetExpense ;
			
			mExpenseType    = expense.ExpenseType ;
			mRowNumber      = expense.RowNumber ;
			
			mIsBillable     = expenseDetail.IsBillable ;
			mIgnoreAccrual  = expenseDetail.IgnoreAccrual ;
			
			// Resource fields are filled only when the expense type is exactly "Resource"; for
			// other types ResourceCode stays null and ResourceUID empty, so RecreateResourceUID
			// returns Guid.Empty.
			if ( object.Equals ( mExpenseType,"Resource" ) )
			{
				Resource   resource= expense.Resource ;
				
				if ( resource != null )
				{
					mResourceUID = resource.UID ;
					mResourceCode= resource.Code ;
					mResourceDescription = resource.Description ;
				}
			}

			UnitOfMeasure uom= expenseDetail.UnitOfMeasure ;
				
			if ( uom != null )
			{
				mUnitOfMeasureUID = uom.UID ;
				mUnitOfMeasureName= uom.Name ;
			}
			
			mQuantity       = expenseDetail.Quantity.Value ;
			
			mNote           = expense.Note ;
			
			mUserTags       = new UserTagInfo [3] ;
			// Every slot gets a UserTagInfo; when the lookup yields null its constructor leaves
			// all fields default, and the resulting null Code makes RecreateUserTagUID return
			// Guid.Empty for that slot.
			mUserTags [0]   = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                    expenseDetail.JobAttachedTo,expense.UserTag1UID ) ) ;
			mUserTags [1]   = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                    expenseDetail.JobAttachedTo,expense.UserTag2UID ) ) ;
			mUserTags [2]   = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                    expenseDetail.JobAttachedTo,expense.UserTag3UID ) ) ;
			
			// The cast depends on mCurrency having just been set to a CurrencyInfo; the source
			// currency's UID is copied onto it explicitly.
			mCurrency       = new CurrencyInfo ( expense.Currency ) ;
			((CurrencyInfo) mCurrency).UID = expense.Currency.UID ;
			
			mCosts          = CostCategoryManager.CreateCostsArray () ;
			
			// Index i of the cost array lines up with the detail's cost category i, and each value
			// goes through the expense's as-entered conversion.
			for ( int i= 0 ; i < mCosts.Length ; i++ )
			    mCosts [i] = expense.GetAsEnteredTotalCostValue ( expenseDetail.GetCostValue ( i ) ) ;
			
			// Without a contact, all seller fields stay at their defaults, and RecreateSellerUID
			// then returns Guid.Empty because the company name is null.
			Contact contact = expense.Contact ;
				
			if ( contact != null )
			{
				mSellerUID        = contact.UID ;
				mSellerCompanyName= contact.CompanyName ;
				mSellerFirstName  = contact.FirstName ;
				mSellerLastName   = contact.LastName ;
			}

			mDescription    = expense.Description ;
		}
		
		/// <summary>
		/// Builds a time-entry row: the type is fixed to "Employee / Machine", quantity is 1 in the
		/// job's each unit, IgnoreAccrual is false, and the three hour fields are copied
		/// separately.
		/// </summary>
		public ExpenseInfo ( EmployeeTime time )
		{
			mExpenseType       = "Employee / Machine" ;
			mIsBillable        = time.IsBillable ;
			mIgnoreAccrual     = false ;
			
			mHours             = time.Hours ;
			mHours2            = time.Hours2 ;
			mHours3            = time.Hours3 ;
			
			mQuantity          = 1.0 ;
			
			UnitOfMeasure uom  = UnitOfMeasureFactory.GetFactory().GetEachUM ( time.JobAttachedTo ) ;
			mUnitOfMeasureUID  = uom.UID ;
			mUnitOfMeasureName = uom.Name ;
			
			// The detail and progress record are used without null checks, while the actual
			// resource and the resource are both optional.
			TimesheetDetail detail= time.TimesheetDetail ;
			
			mRowNumber = detail.RowNumber ;
			
			ActualResource actualResource= detail.ActualResource ;

			if ( actualResource != null )
			{
				mActualResourceName= actualResource.Name ;
				mActualResourceID  = actualResource.IdentificationNumber ;
			}
			
			Resource resource= detail.Resource ;
				
			if ( resource != null )
			{
				mResourceUID = resource.UID ;
				mResourceCode= resource.Code ;
				mResourceDescription = resource.Description ;
			}

			mUserTags      = new UserTagInfo [3] ;
			mUserTags [0]  = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                   time.JobAttachedTo,detail.UserTag1UID ) ) ;
			mUserTags [1]  = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                   time.JobAttachedTo,detail.UserTag2UID ) ) ;
			mUserTags [2]  = new UserTagInfo ( UserTagFactory.GetFactory().GetUserTag (
			                                   time.JobAttachedTo,detail.UserTag3UID ) ) ;
			
			CostItemProgress progress= time.CostItemProgress ;
			
			mCurrency      = new CurrencyInfo ( progress.Currency ) ;
			((CurrencyInfo) mCurrency).UID = progress.Currency.UID ;
			
			// Category costs, the add-on total and the three charge rates all go through the
			// progress record's as-entered conversion, the same one DownloadedTimesheetInfo uses
			// for TotalCost.
			mCosts         = time.GetCategoryCosts () ;
			
			for ( int i= 0 ; i < mCosts.Length ; i++ )
			    mCosts [i] = progress.GetAsEnteredTotalCostValue ( mCosts [i] ) ;
			
			mAddOnTotal    = progress.GetAsEnteredTotalCostValue ( time.AddOnTotal ) ;
			mChargeRate1   = progress.GetAsEnteredTotalCostValue ( time.ChargeRate1 ) ;
			mChargeRate2   = progress.GetAsEnteredTotalCostValue ( time.ChargeRate2 ) ;
			mChargeRate3   = progress.GetAsEnteredTotalCostValue ( time.ChargeRate3 ) ;
		}
		
		/// <summary>
		/// Resolves in three steps: by name in the job; then, if the "HDLibrary" job is loaded, by
		/// name there, cloning the match into the job; then the job's each unit. It throws
		/// ApplicationException when called off a business object thread.
		/// </summary>
		public Guid RecreateUnitOfMeasureUID ( Job job )
		{
			if ( !BusinessObjectFactory.IsBusinessObjectThread )
			    throw new ApplicationException ( string.Format (
			       "Attempt to call {0}.RecreateUnitOfMeasureUID() from a non-BO thread",GetType().FullName ) ) ;
			
			UnitOfMeasure unitOfMeasure= null ;
			
			if ( mUnitOfMeasureName != null )
			{
				unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure ( job,mUnitOfMeasureName ) ;
				
				if ( unitOfMeasure == null  &&  TalvoNix.JobServices.JobFactory.GetFactory().IsLoaded ( "HDLibrary" ) )
				{
					UnitOfMeasure source= UnitOfMeasureFactory.GetFactory().GetUnitOfMeasure (
					    Job.LoadJob ( "HDLibrary",true,false ),mUnitOfMeasureName ) ;
					if ( source != null )
					    unitOfMeasure = (UnitOfMeasure) source.CloneTo ( job,false ) ;
				}
			}
			
			if ( unitOfMeasure == null )
			    unitOfMeasure = UnitOfMeasureFactory.GetFactory().GetEachUM ( job ) ;
			
			return unitOfMeasure.UID ;
		}
		
		/// <summary>
		/// Has no thread check. It matches by company name and then exact first and last names; a
		/// library match is swapped for the job's own contact through factory.GetJobContact. A null
		/// company name gives Guid.Empty.
		/// </summary>
		public Guid RecreateSellerUID ( Job job, ContactUserFactory factory )
		{
			Contact  contact = null ;
			
			if ( SellerCompanyName != null )
			{
				contact = GetContact ( job,SellerCompanyName,SellerFirstName,SellerLastName ) ;
				
				if ( contact == null  &&  TalvoNix.JobServices.JobFactory.GetFactory().IsLoaded ( "HDLibrary" ) )
				{
					contact = GetContact ( Job.LoadJob ( "HDLibrary",true,false ),
					    SellerCompanyName,SellerFirstName,SellerLastName ) ;
					
					if ( contact != null )
					    contact = factory.GetJobContact ( job,contact ) ;
				}
			}
			
			return ( contact == null ) ? Guid.Empty : contact.UID ;
		}
		
		/// <summary>
		/// Looks up the resource by code in the job first. The library fallback runs only when the
		/// stored UID is set, searches by UID rather than code, and clones any match into the job.
		/// </summary>
		public Guid RecreateResourceUID ( Job job )
		{
			if ( !BusinessObjectFactory.IsBusinessObjectThread )
			    throw new ApplicationException ( string.Format (
			       "Attempt to call {0}.RecreateResourceUID() from a non-BO thread",GetType().FullName ) ) ;
			
			Resource resource= null ;
			
			if ( mResourceCode != null )
			    resource = (Resource) ResourceFactory.GetFactory().GetBusinessObject ( job,"Code",mResourceCode ) ;
			
			if ( resource == null  &&  mResourceUID != Guid.Empty  &&
			    TalvoNix.JobServices.JobFactory.GetFactory().IsLoaded ( "HDLibrary" ) )
			{
				resource = ResourceFactory.GetFactory().GetResource ( Job.LoadJob ( "HDLibrary",true,false ),mResourceUID ) ;
				
				if ( resource != null )
				    resource = (Resource) resource.CloneTo ( job,false ) ;
			}

			return ( resource == null ) ? Guid.Empty : resource.UID ;
		}
		
		/// <summary>
		/// An index outside 0 to 2 gives Guid.Empty. Among the job's tags with the stored code, it
		/// picks the first whose register factory description and field name both equal the stored
		/// ones. A factory or field the job cannot find counts as a match. Example: two tags coded
		/// "A" in different registers are told apart by FactoryName.
		/// </summary>
		public Guid RecreateUserTagUID ( Job job, int index )
		{
			UserTag userTag = null ;
			
			if ( index >= 0  &&  index < mUserTags.Length )
			{
				UserTagInfo userTagInfo= mUserTags [index] ;
				
				if ( userTagInfo != null  &&  userTagInfo.Code != null )
				{
					ArrayList userTags= UserTagFactory.GetFactory().GetBusinessObjects (
					    job,"Code",userTagInfo.Code ) ;
					
					// The loop stops at the first tag that matches.
					for ( int i= 0 ; i < userTags.Count && userTag == null ; i++ )
					{
						UserTag current= (UserTag) userTags [i] ;
						
						Factory factory= FactoryFactory.GetFactory().GetFactory ( job,current.RegisterUID ) ;
						
						if ( factory == null  ||  object.Equals ( factory.Description,userTagInfo.FactoryName ) )
						{
							Field field= FieldFactory.GetFactory().GetField ( job,current.FieldUID ) ;

							if ( field == null  ||  object.Equals ( field.FieldName,userTagInfo.FieldName ) )
							    userTag = current ;
						}
					}
				}
			}

			return ( userTag == null ) ? Guid.Empty : userTag.UID ;
		}
		
		/// <summary>
		/// Shares the currency logic with DownloadedTimesheetInfo and creates the currency in the
		/// job when it is missing; it throws when called off a business object thread.
		/// </summary>
		public Currency RecreateCurrency ( Job job )
		{
			if ( !BusinessObjectFactory.IsBusinessObjectThread )
			    throw new ApplicationException ( string.Format (
			       "Attempt to call {0}.RecreateCurrency() from a non-BO thread",GetType().FullName ) ) ;
			
			return DownloadedTimesheetInfo.RecreateJobCurrency ( job,mCurrency,true ) ;
		}
		
		/// <summary>
		/// Returns the first contact with the given company name whose first and last names are
		/// equal by object.Equals, so two nulls match; returns null when none does.
		/// </summary>
		private Contact GetContact ( Job job,string companyName,string firstName,string lastName )
		{
			Contact contact= null ;
			
			ContactFactory factory= ContactFactory.GetFactory() ;
			ArrayList companies= factory.GetBusinessObjects ( job,"CompanyName",companyName ) ;
				
			foreach ( Contact company in companies )
			{
				if  (
				    (  object.Equals ( company.FirstName,firstName )  &&
				    object.Equals ( company.LastName,lastName )  )  )
				{
					contact = company ;
					break ;
				}
			}
			
			return contact ;
		}
		
		public string ExpenseType
		{
			get { return mExpenseType ; }
			set { mExpenseType = value ; }
		}
		
		public bool IsBillable
		{
			get { return mIsBillable ; }
			set { mIsBillable = value ; }
		}
		
		public bool IgnoreAccrual
		{
			get { return mIgnoreAccrual ; }
			set { mIgnoreAccrual = value ; }
		}
		
		public double Hours
		{
			get { return mHours ; }
			set { mHours = value ; }
		}
		
		public double Hours2
		{
			get { return mHours2 ; }
			set { mHours2 = value ; }
		}
		
		public double Hours3
		{
			get { return mHours3 ; }
			set { mHours3 = value ; }
		}
		
		public Guid ResourceUID
		{
			get { return mResourceUID ; }
			set { mResourceUID = value ; }
		}
		
		public string ResourceCode
		{
			get { return mResourceCode ; }
			set { mResourceCode = value ; }
		}
		
		public string ResourceDescription
		{
			get { return mResourceDescription ; }
			set { mResourceDescription = value ; }
		}
		
		public int RowNumber
		{
			get { return mRowNumber ; }
			set { mRowNumber = value ; }
		}
		
		public string ActualResourceName
		{
			get { return mActualResourceName ; }
			set { mActualResourceName = value ; }
		}
		
		public string ActualResourceID
		{
			get { return mActualResourceID ; }
			set { mActualResourceID = value ; }
		}
		
		/// <summary>
		/// Returns the backing array itself, so writes through it change this instance. GetCost and
		/// SetCost index the same array and throw for an index outside it.
		/// </summary>
		public double [] Costs
		{
			get { return mCosts ; }
		}
		
		public double GetCost ( int index )
		{
			return mCosts [index] ;
		}
		
		public void SetCost ( int index, double value )
		{
			mCosts [index] = value ;
		}
		
		/// <summary>
		/// UserTag1 to UserTag3 are slots 0 to 2, the same indexes RecreateUserTagUID takes.
		/// </summary>
		public UserTagInfo UserTag1
		{
			get { return mUserTags [0] ; }
			set { mUserTags [0] = value ; }
		}
		
		public UserTagInfo UserTag2
		{
			get { return mUserTags [1] ; }
			set { mUserTags [1] = value ; }
		}
		
		public UserTagInfo UserTag3
		{
			get { return mUserTags [2] ; }
			set { mUserTags [2] = value ; }
		}
		
		public string Note
		{
			get { return mNote ; }
			set { mNote = value ; }
		}
		
		public Guid UnitOfMeasureUID
		{
			get { return mUnitOfMeasureUID ; }
			set { mUnitOfMeasureUID = value ; }
		}
		
		public string UnitOfMeasureName
		{
			get { return mUnitOfMeasureName ; }
			set { mUnitOfMeasureName = value ; }
		}
		
		public double Quantity
		{
			get { return mQuantity ; }
			set { mQuantity = value ; }
		}
		
		public Guid SellerUID
		{
			get { return mSellerUID ; }
			set { mSellerUID = value ; }
		}
		
		public string SellerCompanyName
		{
			get { return mSellerCompanyName ; }
			set { mSellerCompanyName = value ; }
		}
		
		public string SellerFirstName
		{
			get { return mSellerFirstName ; }
			set { mSellerFirstName = value ; }
		}
		
		public string SellerLastName
		{
			get { return mSellerLastName ; }
			set { mSellerLastName = value ; }
		}
		
		public string Description
		{
			get { return mDescription ; }
			set { mDescription = value ; }
		}
		
		public double AddOnTotal
		{
			get { return mAddOnTotal ; }
			set { mAddOnTotal = value ; }
		}
		
		public double ChargeRate1
		{
			get { return mChargeRate1 ; }
			set { mChargeRate1 = value ; }
		}
		
		public double ChargeRate2
		{
			get { return mChargeRate2 ; }
			set { mChargeRate2 = value ; }
		}
		
		public double ChargeRate3
		{
			get { return mChargeRate3 ; }
			set { mChargeRate3 = value ; }
		}
		
		public ICurrency Currency
		{
			get { return mCurrency ; }
			set { mCurrency = value ; }
		}
		
		string            mExpenseType ;
		bool              mIsBillable ;
		bool              mIgnoreAccrual ;
		
		double            mHours ;
		double            mHours2 ;
		double            mHours3 ;
		
		Guid              mResourceUID ;
		string            mResourceCode ;
		string            mResourceDescription ;
		
		int               mRowNumber ;
		string            mActualResourceName ;
		string            mActualResourceID ;

		/// <summary>
		/// Every constructor sets this to length 3; the setters of UserTag1 to UserTag3 replace
		/// single slots, never the array.
		/// </summary>
		UserTagInfo []    mUserTags ;
		double []         mCosts ;
		string            mNote ;
		
		Guid              mUnitOfMeasureUID ;
		string            mUnitOfMeasureName ;
		double            mQuantity ;
		
		Guid              mSellerUID ;
		string            mSellerCompanyName ;
		string            mSellerFirstName ;
		string            mSellerLastName ;
		
		string            mDescription ;
		
		double            mAddOnTotal ;
		double            mChargeRate1 ;
		double            mChargeRate2 ;
		double            mChargeRate3 ;
		
		/// <summary>
		/// Both data constructors store a CurrencyInfo carrying the source currency's UID;
		/// RecreateCurrency resolves it by name only.
		/// </summary>
		ICurrency         mCurrency ;
	}
}
