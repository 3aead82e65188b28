using System;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	/// <summary>
	/// Summary description for CostSourceFactory.
	/// </summary>
	public class CostSourceFactory
		:
		BareDescriptionFactory, IMergeableFactory
	{
		/*************************************/
		/* Constructors                      */
		/*************************************/
		public static void Initialize()
		{
			// Initialize must run before any lookup, because the single instance is otherwise
			// uninitialised.
			mInstance.Init( new CostSource(), "CostSources" );
			// The array alternates stored value and localized text. Every constant needs a pair,
			// or that category shows no translated label.
			mInstance.AddLocalizedColumnValues( "Description",
												new string[] {
															CostSource.Detail, UIContent.CostSourceDetail,
															CostSource.Plug, UIContent.CostSourcePlug,
															CostSource.Quote, UIContent.CostSourceQuote
														} );
		}

		/// <summary>
		/// This is the only instance, since the constructor is private. All callers share it
		/// through GetFactory.
		/// </summary>
		private static readonly CostSourceFactory mInstance = new CostSourceFactory();

		private CostSourceFactory()
		{}
		/*************************************/
		/* End Constructors                  */
		/*************************************/
	
		/*************************************/
		/* Public Methods                    */
		/*************************************/

		public static CostSourceFactory GetFactory()
		{
			return mInstance;
		}

		protected override BusinessObject CreateDefaultBusinessObject( Job job )
		{
			// The default object has an empty description, so none of its IsDetail, IsPlug or
			// IsQuote flags is set.
			return CreateCostSource( job, "" );
		}

		public CostSource CreateCostSource( Job job, String description )
		{
			// The create command builds the object, and the get command looks it up by the same
			// description.
			return ( CostSource ) CreateBusinessObject( job, new CreateCommand( job, description ),
				new GetCommand( description ) );
		}

		public CostSource GetCostSource( Job job, string description )
		{
			// Matches the stored Description column, so pass a constant such as CostSource.Detail,
			// not the localized label.
			return ( CostSource ) GetBusinessObject( job, "Description", description );
		}

		public CostSource GetCostSource( Job job, Guid UID )
		{
			return ( CostSource ) GetBusinessObject( job, UID );
		}
		/*************************************/
		/* End Public Methods                */
		/*************************************/

		/*************************************/
		/* Protected/Internal Methods        */
		/*************************************/
		protected override BusinessObject CreateExistingBusinessObject( Job job, object[] columnValues )
		{
			// Used for rows that already exist. Init then derives the flags from the loaded
			// Description.
			return new CostSource( job, columnValues, this );
		}

		/// <summary>
		/// Retrieves the DETAIL cost source based on the passed job
		/// </summary>
		/// <param name="job"></param>
		/// <returns></returns>
		public CostSource GetDetailCostSource( Job job )
		{
			return GetCostSource( job, CostSource.Detail );
		}

		/// <summary>
		/// Retrieves the QUOTE cost source based on the passed job
		/// </summary>
		/// <param name="job"></param>
		/// <returns></returns>
		public CostSource GetQuoteCostSource( Job job )
		{
			return GetCostSource( job, CostSource.Quote );
		}

		/// <summary>
		/// Retrieves the PLUG cost source based on the passed job
		/// </summary>
		/// <param name="job"></param>
		/// <returns></returns>
		public CostSource GetPlugCostSource( Job job )
		{
			return GetCostSource( job, CostSource.Plug );
		}

		/*************************************/
		/* End Protected/Internal Methods    */
		/*************************************/

		/// <summary>
		/// Implementation of CreateBusinessObjectCommand
		/// </summary>
		//	************************************
		//	class CostSourceFactory.CreateCommand
		//	************************************
		private class CreateCommand
			:
			BareDescriptionFactory.CreateCommand
		{
			public CreateCommand( Job job, String description )
				:
				base( job, description )
			{}

			public override BusinessObject NewBusinessObject( BusinessObjectFactory factory )
			{
				// The factory is passed as the base type and cast back. This holds only because
				// this command is created by CostSourceFactory.
				return new CostSource( GetJob(), GetDescription(), ( CostSourceFactory ) factory );
			}
		}
	}
}
