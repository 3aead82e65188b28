/*
 * Holds one named input value for expression evaluation. Value accepts only strings and decimals;
 * doubles are turned into decimals, and null or other types throw. The typed getters report the
 * stored type and return zero or an empty string when the type does not match.
 */
using System;
using System.Collections.Generic;

using TalvoNix.JobServices;

namespace TalvoNix.CostItemServices.Parametric
{
    public class ExpressionInputItem
    {
        /// <summary>
        /// Only Decimal and String are mapped. Unknown has no entry, so ValueDotNetType returns
        /// null for it.
        /// </summary>
        private static Dictionary<DataTypeOption, Type> mDotNetTypeByDataTypeOption = new Dictionary<DataTypeOption, Type>
        {
            { DataTypeOption.Decimal, typeof(decimal) },
            { DataTypeOption.String, typeof(string) },
        };

        public enum DataTypeOption
        {
            Decimal = 2,
            String = 4,
            Unknown = 65535,
        }

        public string InputName { get; set; }
        public string InputDescription { get; set; }

        private object mValue;
        public object Value
        {
            get { return mValue; }
            set 
            { 
                // Infinite and NaN doubles become 0 before conversion, so double.NaN is stored as
                // 0m and 1.5d as 1.5m. A finite double beyond the decimal range, such as 1e30,
                // makes Convert.ToDecimal throw OverflowException.
                if (value is double)
                {
                    var d = (double)value;
                    if (Double.IsInfinity(d) || Double.IsNaN(d))
                    {
                        d = 0.0d;
                    }
                    value = Convert.ToDecimal(d);
                }

                // After a successful set the value is never null; before the first set it is null,
                // and ValueDataType then reports Unknown. Other types, such as int or float, are
                // rejected rather than converted.
                if (value is string || value is decimal)
                {
                    mValue = value;
                }
                else if (value == null)
                {
                    throw new ArgumentNullException("Value");
                }
                else
                {
                    throw new InvalidOperationException(String.Format(
                        "The data type '{0}' is not supported.  Value must be a string or decimal.", value.GetType().Name));
                }
            }
        }

        public DataTypeOption ValueDataType
        {
            get
            {
                if (Value is string)
                {
                    return DataTypeOption.String;
                }
                else if (Value is decimal)
                {
                    return DataTypeOption.Decimal;
                }
                else
                {
                    return DataTypeOption.Unknown;
                }
            }
        }

        public Type ValueDotNetType
        {
            get
            {
                Type type = null;
                // On a miss TryGetValue leaves type as null, which is what the getter returns.
                mDotNetTypeByDataTypeOption.TryGetValue(ValueDataType, out type);

                return type;
            }
        }

        public decimal ValueDecimal
        {
            get
            {
                // No parsing is done, so a string value such as "12" gives 0 here, not 12.
                if (ValueDataType == DataTypeOption.Decimal)
                {
                    return (decimal)Value;
                }
                else
                {
                    return decimal.Zero;
                }
            }
        }

        public string ValueString
        {
            get
            {
                // A decimal value or an unset value gives an empty string here, not its text form.
                if (ValueDataType == DataTypeOption.String)
                {
                    return (string)Value;
                }
                else
                {
                    return String.Empty;
                }
            }
        }
    }
}
