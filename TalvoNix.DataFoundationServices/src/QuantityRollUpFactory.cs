/*
 * Serves one shared factory for the QuantityRollUps table: it creates roll-ups by code, looks them
 * up by UID and names the dialogs that show and edit them. QuantityRollUp and WbsDetail reach it
 * through GetFactory to turn ParentUID and QuantityRollUpUID into objects. Their columns refer to
 * it by ASSEMBLY_AND_CLASS_NAME.
 */
using System;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the quantity roll-ups of a job (table QuantityRollUps).
	/// </summary>
	public class QuantityRollUpFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.QuantityRollUpFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly QuantityRollUpFactory mInstance = new QuantityRollUpFactory();

		public static void Initialize()
		{
			mInstance.Init(new QuantityRollUp(), "QuantityRollUps");
		}

		public override Type GetRegisterDialogType()
		{
			return typeof(StandardRegisterDialog);
		}

		/// <summary>Foundation data is edited in the foundation data dialog of the estimate program.</summary>
		public override Type GetRegisterDialogTypeForEditing()
		{
			// Type.GetType returns null when the estimate assembly or the dialog type cannot be
			// loaded.
			return Type.GetType("TalvoNix.MainInterface.GUI.FoundationDataDialog, " +
				TalvoNix.CommonStrings.Tokens.FoldersAndFiles.EstimateAssemblyName);
		}

		protected QuantityRollUpFactory()
		{
		}

		public static QuantityRollUpFactory GetFactory()
		{
			return mInstance;
		}

		public QuantityRollUp GetQuantityRollUp(Job job, Guid uid)
		{
			// Guid.Empty means "no roll-up", so null is returned without a lookup;
			// WbsDetail.QuantityRollUp relies on this for details that name no roll-up.
			return uid == Guid.Empty ? null : (QuantityRollUp)GetBusinessObject(job, uid);
		}

		public QuantityRollUp CreateQuantityRollUp(Job job, string code)
		{
			return (QuantityRollUp)CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand(code));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			// The default roll-up gets an empty code rather than null, because the Code column
			// does not allow null.
			return CreateQuantityRollUp(job, string.Empty);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new QuantityRollUp(job, columnValues, this);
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
				return new QuantityRollUp(mJob, mCode, (QuantityRollUpFactory)factory);
			}
		}
	}
}
