// Stand-in for System.Web.Helpers.DynamicJsonObject and DynamicJsonArray (ASP.NET Web Pages): the
// dynamic views that Json.Decode gives of a JSON object and a JSON array.
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace System.Web.Helpers
{
    /// <summary>
    /// Gives dynamic access to decoded JSON: a dictionary becomes an object whose members read its
    /// entries (a missing key gives null), and an object array becomes an indexable, enumerable
    /// array, each value wrapped when read.
    /// </summary>
    public sealed class DynamicJsonObject : DynamicObject
    {
        private readonly IDictionary<string, object> mValues;

        public DynamicJsonObject(IDictionary<string, object> values)
        {
            mValues = values;
        }

        internal static object Wrap(object value)
        {
            if (value is IDictionary<string, object> values)
                return new DynamicJsonObject(values);
            if (value is object[] items)
                return new DynamicJsonArray(items);
            return value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            mValues.TryGetValue(binder.Name, out result);
            result = Wrap(result);
            return true;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            mValues[binder.Name] = value;
            return true;
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return mValues.Keys;
        }
    }

    public sealed class DynamicJsonArray : DynamicObject, IEnumerable<object>
    {
        private readonly object[] mItems;

        public DynamicJsonArray(object[] items)
        {
            mItems = items;
        }

        public int Length => mItems.Length;

        public object this[int index] => DynamicJsonObject.Wrap(mItems[index]);

        public override bool TryGetIndex(GetIndexBinder binder, object[] indexes, out object result)
        {
            result = this[(int)indexes[0]];
            return true;
        }

        public IEnumerator<object> GetEnumerator()
        {
            return mItems.Select(DynamicJsonObject.Wrap).GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
