using System;
using System.Collections;
using System.Linq;

using TalvoNix.NetworkServices.Common;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	class BusinessObjectRequestMarshaller : WorkRequest.IMarshaller
	{
		internal static void ValidateMarshalling(WorkRequest request, BusinessObject businessObject)
		{
			if(businessObject == null)
				return;

			try
			{
				// A business object whose job is no longer active cannot be found again on
				// unmarshal. It only produces a warning, and the request goes on.
				if(!(request is BusinessObjectWorkRequest && ((BusinessObjectWorkRequest)request).IsLocalWork)
					&& !businessObject.Factory.IsActive(businessObject.JobAttachedTo))
				{
					//	This can happen if for example, the return result from some
					//	method bound to a job manager instance was previously marked
					//	GiveUpJobs(), unloading that job beneath the client.  In such
					//	a case it is necessary to make the triggering method either
					//	clearly DS work or make sure the Result is CloneForClient()ed.
					//	See JobChangeManager.CreateExcavationInfo(), for example:
					//		return excavationInfo.CloneForClient();

					LogManager.Log(Level.Warning, "WARNING: Attempt to serialize transient BusinessObject in a non-local request at:\n{0}", Environment.StackTrace);
				}
			}
			catch(Exception ex)
			{
				LogManager.Log(Level.Error, ex);
			}
		}

		public object Marshal(WorkRequest request, object obj, out bool isHandled)
		{
			object marshalledObj = null;
			isHandled = false;

			if(obj is Job)
			{
				// Encodings: "<JOB>code", "<BO>|table|job|uid", "<BOFACTORY>table". Unmarshal and
				// UpdateMarshalledBusinessObjectString both parse these exact forms.
				marshalledObj = "<JOB>" + ((Job)obj).Code;
				isHandled = true;
			}
			else if(obj is BusinessObject)
			{
				BusinessObject businessObject = (BusinessObject)obj;

				ValidateMarshalling(request, businessObject);

				if(request is BusinessObjectWorkRequest)
					((BusinessObjectWorkRequest)request).UpdateJobsRequired(businessObject.JobAttachedTo);

				marshalledObj = string.Format(
					"<BO>|{0}|{1}|{2}",
					businessObject.Factory.TableName,
					businessObject.JobAttachedTo.Code,
					businessObject.UID);
				isHandled = true;
			}
			else if(obj is BusinessObjectFactory)
			{
				marshalledObj = "<BOFACTORY>" + ((BusinessObjectFactory)obj).TableName;
				isHandled = true;
			}

			else if(obj is ArrayList && ((ArrayList)obj).Count > 0)
			{
				ArrayList list = (ArrayList)obj;

				// The first element decides how the whole list is treated, and only its job is
				// recorded.
				if(list[0] is BusinessObject)
				{
					if(request is BusinessObjectWorkRequest)
						((BusinessObjectWorkRequest)request).UpdateJobsRequired(((BusinessObject)list[0]).JobAttachedTo);

					ValidateMarshalling(request, list[0] as BusinessObject);

					marshalledObj = new MarshalledBusinessObjectArrayList(list);
					isHandled = true;
				}
				else if(list[0] is UndeleteInfo)
				{
					if(request is BusinessObjectWorkRequest)
						((BusinessObjectWorkRequest)request).UpdateJobsRequired(((UndeleteInfo)list[0]).Job);

					marshalledObj = new MarshalledUndeleteInfoArrayList(list);
					isHandled = true;
				}
			}

			return marshalledObj;
		}

		public object Unmarshal(WorkRequest request, object obj, out bool isHandled, out bool isInvalid)
		{
			object unmarshalledObj = null;

			isHandled = false;
			isInvalid = false;

			if(obj is string)
			{
				string arg = (string)obj;

				// IMPORTANT!! If change the data encoding, it is IMPERATIVE that also update the WorkRequest
				// UpdateMarshalledBusinessObjectString to handle the new encoding (since it does a raw string replace
				// until this can stop being done, since that method commonly gets called directly from the main
				// thread, not the job manager thread.
				if(arg.StartsWith("<BO>"))
				{
					isHandled = true;

					string[] parts = arg.Split('|');

					// delimited string is comprised of the form "<BO>|ARTable|Job2|UID"
					string tableName = parts[1];
					string jobCode = parts[2];
					string uidAsString = parts[3];

					Job job = JobFactory.GetFactory().GetJob(jobCode);

					// Business objects are looked up only in loaded jobs; an unloaded job leaves
					// the result null, so it is reported as invalid.
					if(job.IsLoaded)
					{
						BusinessObjectFactory factory = BusinessObjectManager.Instance.GetFactory(tableName);

						if(factory != null)
							unmarshalledObj = factory.GetBusinessObject(job, new Guid(uidAsString));
					}
				}
				else if(arg.StartsWith("<BOFACTORY>"))
				{
					isHandled = true;

					// 11 is the length of "<BOFACTORY>".
					string tableName = arg.Substring(11);

					unmarshalledObj = BusinessObjectManager.Instance.GetFactory(tableName);
				}
				else if(arg.StartsWith("<JOB>"))
				{
					isHandled = true;

					// 5 is the length of "<JOB>".
					string jobCode = arg.Substring(5);

					unmarshalledObj = JobFactory.GetFactory().GetJob(jobCode);
				}
			}
			else if(obj is MarshalledBusinessObjectArrayList)
			{
				isHandled = true;

				MarshalledBusinessObjectArrayList collection = (MarshalledBusinessObjectArrayList)obj;
				ArrayList list = collection.GetBusinessObjects();

				if(!collection.IsInvalid)
					unmarshalledObj = list;
			}
			else if(obj is MarshalledUndeleteInfoArrayList)
			{
				isHandled = true;

				MarshalledUndeleteInfoArrayList collection = (MarshalledUndeleteInfoArrayList)obj;

				unmarshalledObj = collection.GetUndeleteInfos();
			}

			// A form that was recognised but cannot be resolved is reported as invalid, not passed
			// on as null.
			if(isHandled && unmarshalledObj == null)
				isInvalid = true;

			return unmarshalledObj;
		}
	}
}
