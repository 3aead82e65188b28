/*
 * Holds a set of filters keyed by column name, each wrapped in a descriptor that also carries a
 * hidden flag, and treats them as one combined test. Evaluate passes a candidate through every
 * descriptor's filter and stops at the first one that rejects it. ConditionFieldNames walks each
 * filter's condition tree once and caches a sorted list of field names with no duplicates; the
 * indexer's setter drops that cache. The composite converts to and from bytes with
 * BinaryFormatter, and both types clone deeply and build text keys joined by a separator made once
 * per process.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using TalvoNix.UtilityServices;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.DataAccess
{
	/// <summary>
	/// Descriptor of a ColumnFilter
	/// </summary>
	[Serializable]
	public class ColumnFilterDescriptor : ICloneable
	{
		/// <summary>
		/// A fresh GUID each time the process starts, so ToString output can be compared only
		/// within one running process.
		/// </summary>
		private static readonly string Separator = Guid.NewGuid().ToString();

		private string mColumnName;
		private Filter mFilter;
		private bool mIsHidden;

		/// <summary>
		/// A filter with no column is stored under the empty name and marked hidden, so it does not
		/// count toward HasColumnFilter.
		/// </summary>
		public ColumnFilterDescriptor(Filter filter) : this(string.Empty, filter, true) {}

		public ColumnFilterDescriptor(string columnName, Filter filter, bool isHidden)
		{
			mColumnName = columnName;
			mFilter = filter;
			mIsHidden = isHidden;
		}

		public string ColumnName => mColumnName;
		public Filter Filter => mFilter;
		public bool IsHidden => mIsHidden;
		
		#region ICloneable Members

		public object Clone()
		{
			return new ColumnFilterDescriptor(mColumnName, (Filter) mFilter.Clone(), mIsHidden);
		}
		
		#endregion

		public override string ToString()
		{
			return string.Join(Separator, ColumnName, Filter.ToString(), IsHidden.ToString());
		}
	}

	/// <summary>
	/// A description of filtering to apply to a job.
	/// </summary>
	[Serializable]
	public class FilterComposite : ICloneable
	{
		private static readonly string Separator = Guid.NewGuid().ToString();

		private Hashtable mFiltersByColumnName;
		/// <summary>
		/// Cache for ConditionFieldNames. It is not serialized, so it is null after deserialization
		/// and is rebuilt on the first read.
		/// </summary>
		[NonSerialized]
		private string[] mConditionFieldNames;

		public FilterComposite()
		{
			mFiltersByColumnName = new Hashtable();
		}

		public FilterComposite(ColumnFilterDescriptor info)
			: this()
		{
			this[info.ColumnName] = info;
		}

		public FilterComposite(Filter filter)
			: this()
		{
			this[string.Empty] = new ColumnFilterDescriptor(filter);
		}

		public ColumnFilterDescriptor this[string columnName]
		{
			get => mFiltersByColumnName[columnName] as ColumnFilterDescriptor;
			set
			{
				// Clears the cache so that the next ConditionFieldNames read includes the new
				// descriptor's fields.
				mConditionFieldNames = null;
				mFiltersByColumnName[columnName] = value;
			}
		}

		public ICollection ColumnNames => mFiltersByColumnName.Keys;

		public string[] ConditionFieldNames
		{
			get
			{
				if (mConditionFieldNames == null)
				{
					List<string> paramNames = new List<string>();
					foreach (ColumnFilterDescriptor cfDescriptor in mFiltersByColumnName.Values)
					{
						PopulateFieldNamesList(cfDescriptor.Filter, paramNames);
					}
					mConditionFieldNames = paramNames.ToArray();
				}
				return mConditionFieldNames;
			}
		}

		private void PopulateFieldNamesList(ICondition cond, List<string> fieldNames)
		{
			if (cond is Filter)
			{
				foreach (ICondition subCond in ((Filter)cond).Conditions)
				{
					PopulateFieldNamesList(subCond, fieldNames);
				}
			}
			else if (cond is Condition)
			{
				string fieldName = ((Condition)cond).FieldName;
				// BinarySearch keeps the list sorted and free of duplicates. With [A, C],
				// searching for B returns -2, and its complement 1 puts B between them. A name
				// already present gives a non-negative index and is skipped.
				int index = fieldNames.BinarySearch(fieldName);
				if (index < 0)
				{
					fieldNames.Insert(~index, fieldName);
				}
			}
		}

		public bool Evaluate(IColumnDataContainer candidate)
		{
			// Each filter is evaluated with no view context.
			return Evaluate(candidate, null);
		}
		
		public bool Evaluate(IColumnDataContainer candidate, IViewContext context)
		{
			// The filters combine as AND, so a composite with no entries accepts every candidate.
			foreach (ColumnFilterDescriptor cfDescriptor in mFiltersByColumnName.Values)
			{
				if (! cfDescriptor.Filter.Evaluate(candidate, context))
				{
					return false;
				}
			}
			return true;
		}

		public static FilterComposite ConstructFromImage(byte[] buffer)
		{
			FilterComposite filter = null;
			// A null or empty buffer, or any deserialization error, gives null instead of an
			// exception; the error is only logged at debug level.
			if (buffer != null && buffer.Length > 0)
			{
				using (MemoryStream stream = new MemoryStream(buffer, false))
				{
					try
					{
						BinaryFormatter formatter = new BinaryFormatter();
						// Types are resolved during deserialization through Filter's ImageBinder.
						formatter.Binder = new Filter.ImageBinder();
						filter = (FilterComposite)formatter.Deserialize(stream);
					}
					catch (Exception e)
					{
						LogManager.Log(Level.Debug, "FilterComposite failed to deserialize (" + e.Message + ")");
					}
					finally
					{
						stream.Close();
					}
				}
			}
			return filter;
		}

		public byte[] GetImage()
		{
			byte[] buffer = null;

			using (MemoryStream stream = new MemoryStream()) 
			{
				BinaryFormatter formatter = new BinaryFormatter();
				try 
				{
					formatter.Serialize(stream, this);
				}
				catch(Exception e)
				{
					LogManager.Log(Level.Debug, "FilterComposite failed to serialize (" + e.Message + ")");
				}
				finally
				{
					// This runs even after Serialize fails, so the returned array holds whatever
					// bytes the stream already has, possibly none.
					stream.Position = 0;
					buffer = stream.ToArray();
					stream.Close();
				}
			}

			return buffer;
		}

		public bool HasColumnFilter
		{
			get
			{
				foreach (string colName in ColumnNames)
				{
					// Hidden descriptors, such as the one from the Filter-only constructor, are
					// ignored, and one visible entry is enough to return true.
					if (! this[colName].IsHidden)
					{
						return true;
					}
				}
				return false;
			}
		}

		#region ICloneable Members

		public object Clone()
		{
			FilterComposite filterComposite = new FilterComposite();
			foreach (string columnName in ColumnNames)
			{
				// Each descriptor is cloned along with its filter, so edits to the copy don't
				// reach this composite.
				filterComposite[columnName] = (ColumnFilterDescriptor) this[columnName].Clone();
			}
			return filterComposite;
		}
		
		#endregion

		public override string ToString()
		{
			// we need to sort for repeatable results because hash table doesn't sort.
			// fortunately ArrayLists do (how staid).
			ArrayList colNames = new ArrayList(ColumnNames);
			colNames.Sort();
			ArrayList colStrings = new ArrayList();
			foreach (string colName in colNames)
			{
				colStrings.Add(this[colName].ToString());
			}
			return string.Join(Separator, (string[])colStrings.ToArray(typeof(string)));
		}
	}
}
