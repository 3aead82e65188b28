using System;
using System.IO;
using TalvoNix.CommonStrings;
using TalvoNix.NetworkServices.Common;

namespace TalvoNix.NetworkServices.BidBuild.Common
{
	/// <summary>
	/// Represents the status of a long-running operation on a job.
	/// </summary>
	public class JobOperationStatus : IRequestData
	{
		#region Enums
		/// <summary>
		/// Represents the type/s of long-running operations.
		/// </summary>
		[Flags]
		public enum OperationFlags : int
		{
			/// <summary>
			/// No long-running operation active.
			/// </summary>
			None = 0x0,
			/// <summary>
			/// Represents "reading in" data from the job database.
			/// </summary>
			InitializeData = 0x1,
			/// <summary>
			/// Represents concurrent task "reading in" data from job database.
			/// </summary>
			ReadData = 0x2,
			/// <summary>
			/// Represents downloading job data.
			/// </summary>
			Download = 0x4,
			/// <summary>
			/// Represents "loading" job data.
			/// </summary>
			Load = 0x8,
			/// <summary>
			/// Represents "loading" modified data.
			/// </summary>
			ReadModified = 0x10,
			/// <summary>
			/// Represents uploading job data.
			/// </summary>
			Upload = 0x20,
			/// <summary>
			/// Represents saving a job database.
			/// </summary>
			SaveDatabase = 0x40,
			/// <summary>
			/// Represents upgrade operation backing up job data.
			/// </summary>
			UpgradeBackup = 0x80,
			/// <summary>
			/// Represents upgrade operation upgrading the schema and then "loading" the data.
			/// </summary>
			UpgradeSchemaAndLoad = 0x100,
			/// <summary>
			/// Represents concurrent task upgrading job data.
			/// </summary>
			UpgradeData = 0x200,
			/// <summary>
			/// Represents upgrade operation saving upgraded data.
			/// </summary>
			UpgradeSave = 0x400,
			/// <summary>
			/// Represents connecting to the server for a job load.
			/// </summary>
			ConnectingToServer = 0x800,
			/// <summary>
			/// Represents loading the data related to the configuration.
			/// </summary>
			LoadingConfigurationRelatedData = 0x1000,
			/// <summary>
			/// Represents loading the user's access to the job's activities.
			/// </summary>
			LoadingAccessToActivity = 0x2000,
			/// <summary>
			/// Represents creating the backup that goes with a save.
			/// </summary>
			CreatingBackup = 0x4000,
			/// <summary>
			/// Represents the end of a job load on the client.
			/// </summary>
			IsLoadFinished = 0x8000,
			/// <summary>
			/// Represents the saved job state being stored.
			/// </summary>
			JobStateSaved = 0x10000,
			/// <summary>
			/// Represents reading the stored job state for a quick open.
			/// </summary>
			QuickOpen = 0x20000,
			/// <summary>
			/// Represents exporting the job (its data written out and saved).
			/// </summary>
			Export = 0x40000,
		}

		/// <summary>
		/// Represents if a long-running operation is starting or ending.
		/// </summary>
		public enum OperationStage : byte
		{
			/// <summary>
			/// Operation is starting.
			/// </summary>
			Start = 0x0,
			/// <summary>
			/// Operation is ending.
			/// </summary>
			Finish = 0x1,
		}
		#endregion Enums

		#region Properties
		/// <summary>
		/// Gets the job uid.
		/// </summary>
		public Guid JobUID { get; }

		/// <summary>
		/// Gets the operation for this notification.
		/// </summary>
		public OperationFlags Operations { get; }

		/// <summary>
		/// Gets the operation staging for this notification.
		/// </summary>
		public OperationStage Stage { get; }
		#endregion Properties

		#region Constructor
		/// <summary>
		/// Initializes a new instance of the <see cref="JobOperationStatus"/> class.
		/// </summary>
		/// <param name="jobUid">The job uid to send the current operation status for.</param>
		/// <param name="operations">The operations for this status.</param>
		/// <param name="stage">The staging of the operations for this status.</param>
		public JobOperationStatus(Guid jobUid, OperationFlags operations, OperationStage stage)
		{
			JobUID = jobUid;
			Operations = operations;
			Stage = stage;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="JobOperationStatus"/> class
		/// from the specified stream.  Used when remoting occurs.
		/// </summary>
		/// <param name="stream">The stream to deserialize this request data from.</param>
		protected JobOperationStatus(Stream stream)
		{
			BinaryReader reader = new BinaryReader(stream);

			JobUID = new Guid(reader.ReadBytes(16));
			Operations = (OperationFlags)reader.ReadInt32();
			Stage = (OperationStage)reader.ReadByte();
		}
		#endregion Constructor

		#region Methods
		/// <summary>
		/// Returns a human friendly description of the operation flag.
		/// </summary>
		/// <param name="flag">The flag.</param>
		/// <returns>A human friendly description of the operation flag</returns>
		public static string GetOperationDescription(OperationFlags flag)
		{
			switch (flag)
			{
				case OperationFlags.InitializeData:
					return CoreContent.JobOperationStatusInitialize;

				case OperationFlags.ReadData:
					return CoreContent.JobOperationStatusReadData;

				case OperationFlags.Download:
					return CoreContent.JobOperationStatusDownload;

				case OperationFlags.Load:
					return CoreContent.JobOperationStatusLoad;

				case OperationFlags.ReadModified:
					return CoreContent.JobOperationStatusReadModified;

				case OperationFlags.Upload:
					return CoreContent.JobOperationStatusUpload;

				case OperationFlags.SaveDatabase:
					return CoreContent.JobOperationStatusSaveDatabase;

				case OperationFlags.UpgradeBackup:
					return CoreContent.JobOperationStatusUpgradeBackup;

				case OperationFlags.UpgradeSchemaAndLoad:
					return CoreContent.JobOperationStatusUpgradeSchemaAndLoad;

				case OperationFlags.UpgradeData:
					return CoreContent.JobOperationStatusUpgradeData;

				case OperationFlags.UpgradeSave:
					return CoreContent.JobOperationStatusUpgradeSave;

				default:
					return string.Empty;
			}
		}

		#region IRequestData Methods
		/// <summary>
		/// Serializes this request data to the specified stream.  Used during remoting.
		/// </summary>
		/// <param name="stream">The stream to serialize this request data to.</param>
		void IRequestData.Serialize(Stream stream)
		{
			var writer = new BinaryWriter(stream);
			writer.Write(JobUID.ToByteArray());
			writer.Write((int)Operations);
			writer.Write((byte)Stage);
		}
		#endregion IRequestData Methods

		#region ToString
		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		/// <returns>A string that represents the current object.</returns>
		public override string ToString()
		{
			return string.Format("JobOperationStatus [JobUID={0} OperationFlags={1} Stage={2}]", JobUID, Operations, Stage);
		}
		#endregion ToString
		#endregion Methods
	}
}
