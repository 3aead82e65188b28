/*
 * Holds an ordered list of conditions and nested filters, each tagged AND or OR, and tests them
 * against a row container. It can also render them as readable text or as SQL filter text.
 * Conditions added to a filter are clones given a back-reference to that filter, and Clone
 * rebuilds a filter through AddFilterContents. A filter can be saved to a binary image and rebuilt
 * from it. When rebuilding, the binder limits the image to filter-related types.
 */
using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using TalvoNix.CommonStrings;
using TalvoNix.UtilityServices.Configuration;
using System.Data;
using TalvoNix.UtilityServices;
using System.Linq;

namespace TalvoNix.DataAccess
{
	[Serializable]
	public class Filter : ICondition
	{
	
		/// <summary>
		/// Connector used when this filter is nested in another one, read by the parent's Evaluate
		/// and string builders.
		/// </summary>
		private Condition.BooleanType mBooleanType;
		
		public enum CustomFilterVersion
		{
			Version0 = 0,
			Version1 = 1,
		}
		
		public CustomFilterVersion Version { get; set; }

		public Filter()
		{
			// Only new filters start at Version1; the formatter does not run this constructor, so
			// a restored image keeps whatever value it holds.
			Version = CustomFilterVersion.Version1;
		}

		/// <summary>
		/// Two nulls match through ReferenceEquals. Otherwise filters match when their readable
		/// text matches, so two condition lists that render alike count as the same.
		/// </summary>
		public static bool SameFilter(Filter filter1, Filter filter2)
		{
			if (ReferenceEquals(filter1, filter2))
			{
				return true;
			}
			// only one is null, not different due to possible op override
			if ((filter1 != null && filter2 == null) || (filter1 == null && filter2 != null))
			{
				return false;
			}
			
			return filter1.ToString().Equals(filter2.ToString());
		}

		public bool IsEmpty()
		{
			return mConditions.Count == 0;
		}

		/// <summary>
		/// Holds both Condition and nested Filter objects, all treated as ICondition, in evaluation
		/// order.
		/// </summary>
		private ArrayList mConditions = new ArrayList();

		/// <summary>
		/// Only lets the types of a filter image through deserialization.
		/// </summary>
		internal sealed class ImageBinder : SerializationBinder
		{
			/// <summary>
			/// Deserialization fails unless every type in the image is one of the filter types,
			/// a collection that holds them, or a Guid or enum condition value; the formatter
			/// writes the other values (strings, numbers, dates) without asking for a type.
			/// </summary>
			public override Type BindToType(string assemblyName, string typeName)
			{
				// With throwOnError false, an unresolvable name yields null, which fails every
				// test below and reaches the exception.
				Type type = Type.GetType(typeName + ", " + assemblyName, false);
				if (type == typeof(Filter) || type == typeof(Condition) || type == typeof(FilterComposite) ||
					type == typeof(ColumnFilterDescriptor) || type == typeof(ArrayList) || type == typeof(Hashtable) ||
					type == typeof(object[]) || type == typeof(Guid) || (type != null && type.IsEnum))
				{
					return type;
				}

				throw new SerializationException("Unexpected type in filter image: " + typeName);
			}
		}

		/// <summary>
		/// Returns null for a null or empty buffer and for any deserialization failure; failures
		/// are only logged at debug level.
		/// </summary>
		public static Filter ConstructFromImage(byte[] buffer)
		{
			Filter filter = null;

			if(buffer != null && buffer.Length > 0)
			{
				using (MemoryStream stream = new MemoryStream(buffer, false)) 
				{
					try 
					{
						BinaryFormatter formatter = new BinaryFormatter();
						formatter.Binder = new ImageBinder();
						filter = (Filter)formatter.Deserialize(stream);
					}
					catch(Exception e)
					{
						LogManager.Log(Level.Debug, "Filter failed to deserialize (" + e.Message + ")");
					}
					finally
					{
						stream.Close();
					}
				}
			}
			return filter;
		}
		
		/// <summary>
		/// Rewrites DateTime filter values in place with ToUniversalTime, recursing through nested
		/// filters so every level is converted.
		/// </summary>
		public static void ConvertToUtc(ICondition icondition)
		{
			Condition condition = icondition as Condition;
			if (condition != null)
			{
				object obj = condition.FilterValue;
				if (obj is DateTime)
				{
					DateTime dt = (DateTime) obj;
					condition.FilterValue = dt.ToUniversalTime();
				}
			}
			Filter filter = icondition as Filter;
			if (filter != null)
			{
				foreach (ICondition condition2 in filter.Conditions)
				{
					ConvertToUtc(condition2);
				}
			}
			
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
					LogManager.Log(Level.Debug, "Filter failed to serialize (" + e.Message + ")");
				}
				finally
				{
					// The copy is taken in finally, so a failed serialize still returns an array
					// holding whatever bytes were written before the failure.
					stream.Position = 0;
					buffer = stream.ToArray();
					stream.Close();
				}
			}

			return buffer;
		}

		public Condition AddCondition(string fieldName, Condition.OperatorType opType, object filterValue)
		{
			Condition condition = new Condition(this, fieldName, opType, filterValue);
			mConditions.Add(condition);
			return condition;
		}

		public Condition AddCondition(string fieldName, Condition.OperatorType opType, Condition.BooleanType boolType, object filterValue)
		{
			Condition condition = new Condition(this, fieldName, opType, filterValue);
			condition.BooleanOp = boolType;
			mConditions.Add(condition);
			return condition;
		}

		/// <summary>
		/// The argument is cloned, so the caller's instance is not shared and its own filter
		/// reference is left untouched.
		/// </summary>
		public Condition AddCondition(Condition condition)
		{
			Condition cond = (Condition)condition.Clone();
			cond.mFilter = this;
			mConditions.Add(cond);
			return cond;
		}

		public void AddFilterContents(Filter filter)
		{
			foreach (ICondition iCondCloned in filter.mConditions)
			{
				// mFilter is a NonSerialized member of Condition.  It gets lost during .Clone() (well it gets
				// cloned, but then we make it point to filter which is totally different) so update mFilter.
				ICondition cond = iCondCloned.Clone();
				Condition condition = cond as Condition;
				if (condition != null)
				{
					condition.mFilter = this;
				}
				mConditions.Add(cond);
			}
		}

		/// <summary>
		/// Stores the given instance itself, not a clone, so later changes to that filter show up
		/// here.
		/// </summary>
		public void AddFilter(Filter filter)
		{
			mConditions.Add(filter);
		}

		public bool Evaluate(IColumnDataContainer candidate)
		{
			return Evaluate(candidate, null);
		}
		
		/// <summary>
		/// The list is read as groups, split at each entry whose operator is not OR. Each group
		/// passes when any member passes, and the result is true only if every group passes. The
		/// first entry's operator is ignored. An empty filter returns true. Example: [A, B OR, C
		/// AND] with A false, B true and C true. A fails, so the scan finds B true and jumps past
		/// it. C is then checked and the result is true.
		/// </summary>
		public bool Evaluate(IColumnDataContainer candidate, IViewContext context)
		{
			bool result = true;

			for (int i = 0; i < mConditions.Count && result; i++)
			{
				ICondition condition = (ICondition) mConditions[i];
				// After an entry has passed, the OR entries that follow it belong to an already
				// satisfied group and are skipped.
				if (result && i > 0 && condition.BooleanOp == Condition.BooleanType.OR)
				{
					continue;
				}
				result = condition.Evaluate(candidate, context);
				if (! result && i + 1 < mConditions.Count)
				{
					bool moreORsToCome = true;
					bool evalToTrue = true;
					int j = i + 1;
					// Scans the OR entries directly after a failing one. A non-OR entry ends the
					// group as failed, leaving result false, which stops the outer loop.
					for (; j < mConditions.Count && moreORsToCome; j++)
					{
						// don't break out of loop early in this case
						moreORsToCome = ((ICondition) mConditions[j]).BooleanOp == Condition.BooleanType.OR;
						if (! moreORsToCome)
						{
							evalToTrue = false;
							continue;
						}
						evalToTrue = ((ICondition) mConditions[j]).Evaluate(candidate, context);
						if (! evalToTrue)
						{
							continue;
						}
						// Leaving by break skips the j++ step, so j still points at the passing
						// entry and the outer i++ moves past it.
						break;
					}
					if (evalToTrue)
					{
						result = true;
						i = j;
					}
				}
			}
			return result;
		}

		#region ICondition implementation

		public Condition.BooleanType BooleanOp
		{
			get
			{
				return mBooleanType;
			}
			set
			{
				mBooleanType = value;
			}
		}

		public string DevExpressFilter { get; set; }

		/// <summary>
		/// Copies each child through its own Clone, along with the connector and DevExpressFilter
		/// value.
		/// </summary>
		public ICondition Clone()
		{
			Filter filter = new Filter();
			filter.AddFilterContents(this);
			filter.mBooleanType = mBooleanType;
			filter.DevExpressFilter = DevExpressFilter;
			return filter;
		}

		public ArrayList Conditions
		{
			get
			{
				return mConditions;
			}
		}


		public override string ToString()
		{
			return ToString(null);
		}

		public string ToString(ICaptionProvider captionProvider, bool convertTimeToLocal = true)
		{
			string condAnd = CoreContent.DataAccessConditionReadableNameAND + " ";
			string condOr = CoreContent.DataAccessConditionReadableNameOR + " ";

			StringBuilder sb = new StringBuilder();
			for (int i = 0; i < mConditions.Count; i++)
			{
				ICondition condition = mConditions[i] as ICondition;
				// Only nested filters get a connector word here, and only when they are not first;
				// they are wrapped in parentheses.
				if (condition is Filter)
				{
					if (i > 0)
					{
						sb.Append(condition.BooleanOp == Condition.BooleanType.AND ? condAnd : condOr);
					}
					sb.Append("(");
				}
				sb.Append(condition.ToString(captionProvider, convertTimeToLocal));
				if (condition is Filter)
				{
					sb.Append(")");
				}
				sb.Append(" ");
			}

			string filterString = sb.ToString();
			// Strips any AND/OR words left at the front so the text never begins with a connector.
			while (filterString.StartsWith(condAnd) || filterString.StartsWith(condOr))
			{
				if (filterString.StartsWith(condAnd))
				{
					filterString = filterString.Substring(condAnd.Length);
				}
				else if (filterString.StartsWith(condOr))
				{
					filterString = filterString.Substring(condOr.Length);
				}
			}
			return filterString.TrimEnd();
		}

		public string ToSQLString(DataView dataView = null)
		{
			return ToSQLString(string.Empty, dataView);
		}

		public string ToSQLString(string tableName, DataView dataView = null)
		{
			StringBuilder sb = new StringBuilder();
			List<Condition> conditions = mConditions.OfType<Condition>().ToList();
			// The IN form applies only with two or more entries, none of them nested filters. All
			// must be OR equality tests on one field with string values, the first entry included.
			// Example: three such tests on Status become [Status] IN (v1,v2,v3).
			if (conditions.Count > 1 && conditions.Count == mConditions.Count)
			{
				// For an all-equal filter on a common field with value filter type, 
				// change it to an "IN" clause, helps with SQL performance
				string fieldName = conditions.First().FieldName;
				string databaseTableName = conditions.First().TableName;
				if (conditions.All(
						c => c.FieldName == fieldName && 
						c.BooleanOp == Condition.BooleanType.OR &&
						c.OpType == Condition.OperatorType.EQUAL &&
						c.FilterValue is string))
				{
					// Closing brackets in the field name are doubled so the name stays inside its
					// brackets.
					string quotedFieldName = fieldName == null ? null : fieldName.Replace("]", "]]");
					if (databaseTableName == null)
					{
						sb.Append("[" + quotedFieldName + "] IN (");
					}
					else
					{
						// This branch prefixes the first condition's own TableName; the tableName
						// argument is not used here.
						sb.Append(databaseTableName + ".[" + quotedFieldName + "] IN (");
					}
					for (int i = 0; i < conditions.Count; i++)
					{
						if (i > 0)
						{
							sb.Append(",");
						}
						sb.Append(conditions[i].GetSqlFilterValueString(dataView));
					}
					sb.Append(")");
				}
			}
			// An empty builder means the IN form did not apply, so each entry is rendered and
			// joined the same way as in ToString.
			if (sb.Length == 0)
			{
				for (int i = 0; i < mConditions.Count; i++)
				{
					ICondition condition = mConditions[i] as ICondition;
					if (condition is Filter)
					{
						if (i > 0)
						{
							sb.Append(condition.BooleanOp == Condition.BooleanType.AND ? "AND " : "OR ");
						}
						sb.Append("(");
					}
					sb.Append(condition.ToSQLString(tableName, dataView));
					if (condition is Filter)
					{
						sb.Append(")");
					}
					sb.Append(" ");
				}
			}

			string filterString = sb.ToString().Trim();
			while (filterString.StartsWith("AND ") || filterString.StartsWith("OR "))
			{
				if (filterString.StartsWith("AND "))
				{
					filterString = filterString.Substring(4);
				}
				else if (filterString.StartsWith("OR "))
				{
					filterString = filterString.Substring(3);
				}
			}
			filterString = filterString.TrimEnd();
			// A lone nested filter that rendered nothing leaves only its parentheses, which is
			// treated as no filter.
			if (filterString == "()")
			{
				return string.Empty;
			}
			return filterString;
		}

		#endregion
	}
}
