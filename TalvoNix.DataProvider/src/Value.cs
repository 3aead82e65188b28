/*
 * Wraps a value-type value that is fixed at construction and converts it implicitly back to T; for
 * example, double d = new Value<double>(4.0) gives 4.0.
 */
using System;
using System.Xml.Serialization;

namespace TalvoNix.DataProvider
{
    public class Value<T> where T : struct, IComparable<T>
    {
        /// <summary>
        /// new T() yields the type's zero value, such as 0.0 for double.
        /// </summary>
        public Value()
        {
            mValue = new T();
        }

        public Value(T v)
        {
            mValue = v;
        }

        /// <summary>
        /// Converting a null Value&lt;T&gt; throws NullReferenceException, because the field is
        /// read without a check.
        /// </summary>
        public static implicit operator T(Value<T> v)
        {
            return v.mValue;
        }

        #region private variables
        private T mValue;
        #endregion //private variables
    }
}
