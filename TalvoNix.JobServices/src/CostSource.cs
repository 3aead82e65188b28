/*
 * Models a cost source whose identity is its description, with three known descriptions exposed as
 * flags. The flags are set in Init by comparing Description against the public constants.
 * Instances are built by CostSourceFactory, either from a description or from stored column
 * values. GetLikeInstance finds the instance with the same description in another job.
 */
using System;
using TalvoNix;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{

	public class CostSource
		:
		BareDescription
	{
		/*************************************/
		/* Public Constants                  */
		/*************************************/

		public const string Detail = "Detail";
		/// <summary>
		/// These constants are also the stored Description values that the factory pairs with
		/// localized display text.
		/// </summary>
		public const string Plug = "Plug";
		public const string Quote = "Quote";

		/*************************************/
		/* End Public Constants              */
		/*************************************/

		private bool mIsDetail;
		private bool mIsPlug;
		private bool mIsQuote;

		/*************************************/
		/* Accessors                         */
		/*************************************/

        public bool IsDetail
        {
            get { return mIsDetail; }
        }
        public bool IsPlug
        {
            get { return mIsPlug; }
        }
        public bool IsQuote
        {
            get { return mIsQuote; }
        }

		/*************************************/
		/* End Accessors                     */
		/*************************************/



		/*************************************/
		/* Constructors                      */
		/*************************************/
		protected internal CostSource()
		{
		}

		protected internal CostSource( Job job, string description, CostSourceFactory factory )
			:
			base( job, description, factory )
		{

		}

		protected internal CostSource( Job job, object[] columnValues, CostSourceFactory factory )
			:
			base( job, columnValues, factory )
		{

		}

		/*************************************/
		/* End Constructors                  */
		/*************************************/

		/*************************************/
		/* Public Methods                    */
		/*************************************/

		public override BusinessObject GetLikeInstance( Job job, BusinessObject parent )
		{
			// The parent argument is ignored; the match is found only by description within the
			// given job.
			return CostSourceFactory.GetFactory().GetCostSource( job, Description );
		}

		/*************************************/
		/* End Public Methods                */
		/*************************************/

		/*************************************/
		/* Protected/Internal Methods        */
		/*************************************/
		protected override void Init()
		{
			// string.Equals is ordinal and case-sensitive, so "detail" or a null Description sets
			// no flag. At most one flag is true, and all three stay false for any other
			// description.
			mIsDetail = Detail.Equals( Description );
			mIsPlug = Plug.Equals( Description );
			mIsQuote = Quote.Equals( Description );
		}
		/*************************************/
		/* End Protected/Internal Methods    */
		/*************************************/

	}
}
