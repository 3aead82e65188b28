/*
 * Request bundles routing identifiers, two timestamps, a payload and an optional table of named
 * values. The public constructor starts a new exchange (a new UID that is also the ResponseUID),
 * while CreateResponse and RequestSerializer.Deserialize use the internal constructor to set both
 * UIDs explicitly. SerializedDataLength caches the byte size of Data plus the named values as
 * RequestSerializer writes them; changing either resets the cache to -1 so the size is measured
 * again on next read. Clone copies the routing arrays and the value table, so routing changes on a
 * copy leave the original alone.
 */
using System;
using System.Collections;
using System.Text;

namespace TalvoNix.NetworkServices.Common
{
	/// <summary>
	/// The request bus message. Besides Data it holds named data values (AppendDataValue), which
	/// the server also uses to hand the answers of prerequisite requests to a dependent request.
	/// </summary>
	[Serializable]
	public class Request : IRequest
	{
		private Guid mUID;
		private string mType;
		private Guid mRequestorUID;
		private Guid mResponseUID;
		private Guid[] mRecipientUIDs;
		private Guid[] mResponseRecipientUIDs;
		private Guid[] mJobsRequired;
		private Guid[] mJobsAffected;
		private bool mIsInstantResponse;
		private DateTime mTime;
		private DateTime mLocalTime;
		private object mData;
		private Hashtable mDataValues;
		[NonSerialized]
		internal int mSerializedDataLength = -1;

		public Request(Guid requestorUid, string type, bool isInstantResponse, Guid[] recipientUIDs,
			Guid[] responseRecipientUIDs, Guid[] jobsRequired, Guid[] jobsAffected)
			: this(Guid.NewGuid(), Guid.Empty, requestorUid, type, isInstantResponse, recipientUIDs, responseRecipientUIDs,
				jobsRequired, jobsAffected)
		{
		}

		internal Request(Guid uid, Guid responseUid, Guid requestorUid, string type, bool isInstantResponse,
			Guid[] recipientUIDs, Guid[] responseRecipientUIDs, Guid[] jobsRequired, Guid[] jobsAffected)
		{
			mUID = uid;
			// With an empty responseUid the request answers to itself. For example, request A with
			// UID a gets ResponseUID a; A.CreateResponse makes B with a new UID b but ResponseUID
			// a, so every answer in the chain points back to A.
			mResponseUID = (responseUid == Guid.Empty) ? uid : responseUid;
			mRequestorUID = requestorUid;
			mType = type;
			mIsInstantResponse = isInstantResponse;
			mRecipientUIDs = recipientUIDs;
			mResponseRecipientUIDs = responseRecipientUIDs;
			mJobsRequired = jobsRequired;
			mJobsAffected = jobsAffected;
			// Both clocks are stamped on construction; Deserialize overwrites them with the
			// sender's values.
			mTime = DateTime.UtcNow;
			mLocalTime = DateTime.Now;
		}

		public Guid UID { get { return mUID; } }
		public string Type { get { return mType; } }
		public Guid RequestorUID { get { return mRequestorUID; } set { mRequestorUID = value; } }
		public Guid ResponseUID { get { return mResponseUID; } }
		public Guid[] RecipientUIDs { get { return mRecipientUIDs; } set { mRecipientUIDs = value; } }
		public Guid[] ResponseRecipientUIDs { get { return mResponseRecipientUIDs; } set { mResponseRecipientUIDs = value; } }
		public Guid[] JobsRequired { get { return mJobsRequired; } set { mJobsRequired = value; } }
		public Guid[] JobsAffected { get { return mJobsAffected; } set { mJobsAffected = value; } }
		public bool IsInstantResponse { get { return mIsInstantResponse; } set { mIsInstantResponse = value; } }
		public DateTime Time { get { return mTime; } set { mTime = value; } }
		public DateTime LocalTime { get { return mLocalTime; } set { mLocalTime = value; } }

		public object Data
		{
			get { return mData; }
			// The cached size depends on Data, so it must be measured again.
			set { mData = value; mSerializedDataLength = -1; }
		}

		internal Hashtable DataValues
		{
			get { return mDataValues; }
			set { mDataValues = value; }
		}

		public int SerializedDataLength
		{
			get
			{
				// A measured size of 0, which is also what GetSerializedDataLength returns when
				// serialization fails, is cached like any other value and is not retried until
				// Data or a named value changes.
				if (mSerializedDataLength < 0)
				{
					mSerializedDataLength = RequestSerializer.GetSerializedDataLength(this);
				}

				return mSerializedDataLength;
			}
		}

		public object GetDataValue(string key)
		{
			// Gives null both when no values exist and when the key is absent, because the
			// Hashtable indexer returns null for a missing key.
			return (mDataValues == null) ? null : mDataValues[key];
		}

		/// <summary>
		/// Sets a named value; a value appended again under the same key replaces the old one.
		/// </summary>
		public void AppendDataValue(string key, object value)
		{
			if (mDataValues == null)
			{
				mDataValues = new Hashtable();
			}

			mDataValues[key] = value;
			mSerializedDataLength = -1;
		}

		/// <summary>
		/// Creates the answer to this request: it goes to this request's response recipients,
		/// carries this request's ResponseUID and jobs, and comes from the same requestor.
		/// </summary>
		public IRequest CreateResponse(string type)
		{
			// The answer is never instant. Both its recipients and its response recipients are
			// this request's response recipients, and it shares the job arrays by reference.
			return new Request(Guid.NewGuid(), mResponseUID, mRequestorUID, type, false, mResponseRecipientUIDs,
				mResponseRecipientUIDs, mJobsRequired, mJobsAffected);
		}

		/// <summary>
		/// A copy with the same UID; the arrays and the named values are copied, Data is shared.
		/// </summary>
		public IRequest Clone()
		{
			// MemberwiseClone also copies the cached size, which stays correct because the content
			// is equal. The Hashtable clone is shallow, so the values themselves are shared.
			Request clone = (Request)MemberwiseClone();
			clone.mRecipientUIDs = Copy(mRecipientUIDs);
			clone.mResponseRecipientUIDs = Copy(mResponseRecipientUIDs);
			clone.mJobsRequired = Copy(mJobsRequired);
			clone.mJobsAffected = Copy(mJobsAffected);
			clone.mDataValues = (mDataValues == null) ? null : (Hashtable)mDataValues.Clone();
			return clone;
		}

		private static Guid[] Copy(Guid[] array)
		{
			return (array == null) ? null : (Guid[])array.Clone();
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			text.AppendFormat("Request [Type={0} UID={1} ResponseUID={2} RequestorUID={3} Instant={4}", mType, mUID, mResponseUID,
				mRequestorUID, mIsInstantResponse);
			AppendGuids(text, "Recipients", mRecipientUIDs);
			AppendGuids(text, "ResponseRecipients", mResponseRecipientUIDs);
			AppendGuids(text, "JobsRequired", mJobsRequired);
			AppendGuids(text, "JobsAffected", mJobsAffected);
			text.AppendFormat(" Data={0}", Utils.ConvertToString(mData));

			if (mDataValues != null)
			{
				foreach (DictionaryEntry entry in mDataValues)
				{
					text.AppendFormat(" {0}={1}", entry.Key, Utils.ConvertToString(entry.Value));
				}
			}

			text.Append("]");
			return text.ToString();
		}

		private static void AppendGuids(StringBuilder text, string name, Guid[] guids)
		{
			if (guids != null)
			{
				text.AppendFormat(" {0}={1}", name, string.Join(",", Array.ConvertAll(guids, g => g.ToString())));
			}
		}
	}
}
