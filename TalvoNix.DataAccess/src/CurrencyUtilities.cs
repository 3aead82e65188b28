/*
 * Models currencies two ways: a code, symbol and name triple that round-trips through " - "-joined
 * text, and a currency record with a conversion rate and number formatting settings.
 * CurrencySymbolInfo splits text on its separator and, in TryParse, resolves the parts through
 * CurrencyUtils lookups by code and then by symbol. CurrencyInfo writes its fields into a
 * hand-ordered binary layout, and Deserialize reads either that layout or an older one that stored
 * only a symbol-position boolean after the rate. For the older layout, CurrencyUtils supplies the
 * value patterns and the invariant culture supplies the remaining formatting.
 */
using System;
using System.Globalization;
using System.IO;

using TalvoNix.UtilityServices.Configuration;


namespace TalvoNix.DataAccess
{
    /// <summary>
    /// Text form is "Code - Symbol - Name"; parts are positional, so a missing symbol shifts the
    /// name into the symbol slot.
    /// </summary>
    [Serializable]
    public class CurrencySymbolInfo : IComparable<CurrencySymbolInfo>
    {
        private string mCode;
        private string mSymbol;
        private string mName;

        /// <summary>
        /// Marked NonSerialized, so it is left out when the object is serialized; ToString prefers
        /// it over Name when it is not null.
        /// </summary>
        [NonSerialized]
        public string DisplayName;

        /// <summary>
        /// Kept as an array because string.Split takes separator strings only in array form.
        /// </summary>
        public static readonly string[] Separator = new[] { " - " };

        /// <summary>
        /// Every field of this shared instance is null.
        /// </summary>
        public static readonly CurrencySymbolInfo Invalid = new CurrencySymbolInfo();


        public CurrencySymbolInfo()
        {
        }

        /// <summary>
        /// Assigns up to three parts in order and ignores any beyond the third; null or empty text
        /// leaves all three fields null.
        /// </summary>
        public CurrencySymbolInfo(string s)
        {
            var lResult = Parse(s);
            if (lResult != null)
            {
                if (lResult.Length > 0)
                    Code = lResult[0];

                if (lResult.Length > 1)
                    Symbol = lResult[1];

                if (lResult.Length > 2)
                    Name = lResult[2];
            }
        }

        public CurrencySymbolInfo(string code, string symbol, string name)
        {
            mCode = code;
            mSymbol = symbol;
            mName = name;
        }

        public string Code
        {
            get
            {
                return mCode;
            }

            set
            {
                mCode = value;
            }
        }

        public string Symbol
        {
            get
            {
                return mSymbol;
            }

            set
            {
                mSymbol = value;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }

            set
            {
                mName = value;
            }
        }

        public override string ToString()
        {
            // Produces "Code - Symbol - Name", using DisplayName over Name when it is set. For
            // example, "EUR - € - Euro" parses back into three parts.
            return String.Format("{0}{1}{2}{1}{3}", Code, Separator[0], Symbol, DisplayName ?? Name);
        }

        /// <summary>
        /// Collapses to the code when code and symbol match, so Code "CHF" with Symbol "CHF" gives
        /// "CHF", while Code "USD" with Symbol "$" gives "USD - $".
        /// </summary>
        public string ToShortString()
        {
            return Code == Symbol ? Code : string.Format("{0}{1}{2}", Code, Separator[0], Symbol);
        }

        /// <summary>
        /// Returns a looked-up instance rather than one built from the text, so a name or symbol
        /// given in the text is not used.
        /// </summary>
        public static bool TryParse(string s, out CurrencySymbolInfo result)
        {
            result = null;

            var lResult = Parse(s);
            if (lResult != null && lResult.Length > 0)
            {
                result = CurrencyUtils.GetCurrencySymbolInfo(lResult[0]);
                // The symbol lookup runs only for single-part text, so "$" can resolve by symbol,
                // but "$ - Dollar" is tried only as a code.
                if (result == null && lResult.Length == 1)
                    result = CurrencyUtils.GetCurrencySymbolInfoBySymbol(lResult[0]);
            }

            return result != null;
        }

        /// <summary>
        /// RemoveEmptyEntries drops empty pieces, so "EUR -  - Euro" yields two parts, not three.
        /// </summary>
        private static string[] Parse(string s)
        {
            return string.IsNullOrEmpty(s) ? null : s.Split(Separator, StringSplitOptions.RemoveEmptyEntries);
        }

        #region IComparable<CurrencySymbolInfo> Members

        /// <summary>
        /// A null other gives -1, so non-null items sort ahead of null ones; otherwise ordering is
        /// by Name alone.
        /// </summary>
        public int CompareTo(CurrencySymbolInfo other)
        {
            return other != null ? Name.CompareTo(other.Name) : -1;
        }

        #endregion
    }

    /// <summary>
    /// Formatting fields default to the invariant culture's currency settings and the rate to 1.0,
    /// so a new instance formats like the invariant culture at an unchanged rate.
    /// </summary>
    [Serializable]
    public class CurrencyInfo : ICurrency, ICloneable
    {
        private string mName;
        private string mCode;
        private Guid mUid = Guid.Empty;

        private double mConversionRate = 1.0;
        private string mDecimalSeparator = NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
        private string mDigitGroupingSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;

        private int mNegativeValuePattern = NumberFormatInfo.InvariantInfo.CurrencyNegativePattern;
        private int mPositiveValuePattern = NumberFormatInfo.InvariantInfo.CurrencyPositivePattern;
        private int mDigitGroupSize = NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];


        public CurrencyInfo()
        {
        }

        public CurrencyInfo(string name, string code)
        {
            mName = name;
            mCode = code;
        }

        /// <summary>
        /// The UID is not passed along, so the copy keeps Guid.Empty.
        /// </summary>
        public CurrencyInfo(ICurrency currency)
            : this(currency.Name, currency.Code, currency.ConversionRate,
                   currency.DecimalSeparator, currency.DigitGroupingSeparator,
                   currency.NegativeValuePattern, currency.PositiveValuePattern,
                   currency.DigitGroupSize)
        {
        }

        public CurrencyInfo(string name, string code, double conversionRate,
                            string decimalSeparator, string digitGroupingSeparator,
                            int negativeValuePattern, int positiveValuePattern, int digitGroupSize)
        {
            mName = name;
            mCode = code;
            mConversionRate = conversionRate;
            mDecimalSeparator = decimalSeparator;
            mDigitGroupingSeparator = digitGroupingSeparator;
            mNegativeValuePattern = negativeValuePattern;
            mPositiveValuePattern = positiveValuePattern;
            mDigitGroupSize = digitGroupSize;
        }

        /// <summary>
        /// Layout in order: 16 GUID bytes, length-prefixed name and code, an 8-byte rate, the two
        /// separator strings, then three 4-byte integers for the negative pattern, positive pattern
        /// and group size; Deserialize reads the fields back in this order.
        /// </summary>
        public byte[] Serialize()
        {
            byte[] lResult = null;

            using (var lStream = new MemoryStream())
            {
                using (var lOut = new BinaryWriter(lStream))
                {
                    lOut.Write(mUid.ToByteArray());
                    // Null name and code are written as empty strings; the separators are written
                    // without such a fallback.
                    lOut.Write(mName ?? String.Empty);
                    lOut.Write(mCode ?? String.Empty);
                    lOut.Write(mConversionRate);
                    lOut.Write(mDecimalSeparator);
                    lOut.Write(mDigitGroupingSeparator);
                    lOut.Write(mNegativeValuePattern);
                    lOut.Write(mPositiveValuePattern);
                    lOut.Write(mDigitGroupSize);
                }

                lResult = lStream.GetBuffer();
            }

            return lResult;
        }

        /// <summary>
        /// A null or empty buffer yields a default instance rather than an error.
        /// </summary>
        public static CurrencyInfo Deserialize(byte[] buffer)
        {
            var lResult = new CurrencyInfo();

            if (buffer != null && buffer.Length > 0)
            {
                using (var lStream = new MemoryStream(buffer, false))
                {
                    using (var lIn = new BinaryReader(lStream))
                    {
                        // Reads exactly the 16 bytes Serialize wrote with Guid.ToByteArray.
                        lResult.UID = new Guid(lIn.ReadBytes(16));
                        lResult.Name = lIn.ReadString();
                        lResult.Code = lIn.ReadString();
                        lResult.ConversionRate = lIn.ReadDouble();

                        // Position just after the rate, where the two layouts diverge.
                        var lOldPosition = lStream.Position;
                        // The older layout is detected from the raw bytes: its boolean is a zero
                        // byte, or a one followed by a zero byte or the end of the data.
                        var lIsOldLayout = lStream.Length - lOldPosition < 2 || buffer[lOldPosition] == 0 || buffer[lOldPosition + 1] == 0;
                        // Trace: a current-layout "." separator is stored as bytes 01 2E (length
                        // one, then the character), so neither byte is zero and the string is
                        // read; an older boolean true at the end of the data leaves one byte,
                        // which is fewer than two, so the older layout is chosen.
                        lResult.DecimalSeparator = lIsOldLayout ? String.Empty : lIn.ReadString();
                        // A non-empty decimal separator means the current layout; the older
                        // layout leaves it empty and lands in the else branch.
                        if (!string.IsNullOrEmpty(lResult.DecimalSeparator))
                        {
                            lResult.DigitGroupingSeparator = lIn.ReadString();
                            lResult.NegativeValuePattern = lIn.ReadInt32();
                            lResult.PositiveValuePattern = lIn.ReadInt32();
                            lResult.DigitGroupSize = lIn.ReadInt32();
                        }
                        else
                        {
                            // Rewinds to just after the rate so the boolean is read from where the
                            // older layout put it.
                            lStream.Position = lOldPosition;

                            bool lIsSymbolBefore = lIn.ReadBoolean();

                            // The single stored flag decides both patterns; CurrencyUtils maps it
                            // to defaults.
                            lResult.NegativeValuePattern = CurrencyUtils.GetDefaultNegativeValuePattern(lIsSymbolBefore);
                            lResult.PositiveValuePattern = CurrencyUtils.GetDefaultPositiveValuePattern(lIsSymbolBefore);
                            // The older layout stored no separators or group size, so the
                            // invariant culture's values fill them.
                            lResult.DecimalSeparator = NumberFormatInfo.InvariantInfo.CurrencyDecimalSeparator;
                            lResult.DigitGroupingSeparator = NumberFormatInfo.InvariantInfo.CurrencyGroupSeparator;
                            lResult.DigitGroupSize = NumberFormatInfo.InvariantInfo.CurrencyGroupSizes[0];
                        }
                    }
                }
            }

            return lResult;
        }

        #region ICurrency Members

        public Guid UID
        {
            get
            {
                return mUid;
            }

            set
            {
                mUid = value;
            }
        }

        public string Name
        {
            get
            {
                return mName;
            }

            set
            {
                mName = value;
            }
        }

        public double ConversionRate
        {
            get
            {
                return mConversionRate;
            }

            set
            {
                mConversionRate = value;
            }
        }

        public string Code
        {
            get
            {
                return mCode;
            }

            set
            {
                mCode = value;
            }
        }

        public string DecimalSeparator
        {
            get
            {
                return mDecimalSeparator;
            }

            set
            {
                mDecimalSeparator = value;
            }
        }

        public string DigitGroupingSeparator
        {
            get
            {
                return mDigitGroupingSeparator;
            }

            set
            {
                mDigitGroupingSeparator = value;
            }
        }

        public int NegativeValuePattern
        {
            get
            {
                return mNegativeValuePattern;
            }

            set
            {
                mNegativeValuePattern = value;
            }
        }

        public int PositiveValuePattern
        {
            get
            {
                return mPositiveValuePattern;
            }

            set
            {
                mPositiveValuePattern = value;
            }
        }

        public int DigitGroupSize
        {
            get
            {
                return mDigitGroupSize;
            }

            set
            {
                mDigitGroupSize = value;
            }
        }

        #endregion

        #region ICloneable Members

        /// <summary>
        /// All fields are strings, numbers or a Guid, so reassigning a property on the clone leaves
        /// the source unchanged.
        /// </summary>
        public object Clone()
        {
            return MemberwiseClone();
        }

        #endregion
    }
}
