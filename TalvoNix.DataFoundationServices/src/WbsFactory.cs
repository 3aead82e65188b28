using System;
using System.Linq;

using TalvoNix.JobServices;
using TalvoNix.JobServices.GUI;

namespace TalvoNix.DataFoundationServices
{
	/// <summary>
	/// Factory of the work breakdown structures of a job (table Wbses). The cost item columns with
	/// an index (one per WBS) take the WBS at that index, in code order.
	/// </summary>
	public class WbsFactory : BusinessObjectFactory
	{
		public const string ASSEMBLY_AND_CLASS_NAME = "TalvoNix.DataFoundationServices.WbsFactory";
		public const string FactoryName = ASSEMBLY_AND_CLASS_NAME;

		private static readonly WbsFactory mInstance = new WbsFactory();

		public static void Initialize()
		{
			mInstance.Init(new Wbs(), "Wbses");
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

		protected WbsFactory()
		{
		}

		public static WbsFactory GetFactory()
		{
			return mInstance;
		}

		public Wbs GetWbs(Job job, Guid uid)
		{
			return uid == Guid.Empty ? null : (Wbs)GetBusinessObject(job, uid);
		}

		/// <summary>The UID of the WBS at the given index (code order); empty when there is none.</summary>
		public Guid GetWbsUID(Job job, int index)
		{
			Wbs[] wbses = GetBusinessObjects(job).OfType<Wbs>().Where(w => !w.IsDeleted)
				.OrderBy(w => w.Code, StringComparer.OrdinalIgnoreCase).ToArray();
			return index >= 0 && index < wbses.Length ? wbses[index].UID : Guid.Empty;
		}

		public Wbs CreateWbs(Job job, string code)
		{
			return (Wbs)CreateBusinessObject(job, new CreateCommand(job, code), new GetCommand(code));
		}

		protected override BusinessObject CreateDefaultBusinessObject(Job job)
		{
			return CreateWbs(job, string.Empty);
		}

		protected override BusinessObject CreateExistingBusinessObject(Job job, object[] columnValues)
		{
			return new Wbs(job, columnValues, this);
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
				return new Wbs(mJob, mCode, (WbsFactory)factory);
			}
		}
	}
}
