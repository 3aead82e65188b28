using System;

namespace ElraLia.Platform.Models.Enums
{
    /// <summary>
    /// An EnumValue which stores the raw value and the name of that specific enum for simple usage and
    /// conversion between types.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct EnumValue<T>
    {
        /// <summary>
        /// To use, provide a value and a name to identify the value.
        /// </summary>
        /// <param name="value"></param>
        /// <param name="name"></param>
        public EnumValue( T value, string name )
            : this()
        {
            // Value is assigned first, but a missing name still throws before the struct is
            // returned, so a named instance always has a non-empty Name.
            Value = value;

            if ( string.IsNullOrEmpty( name ) )
                throw new ArgumentException( "EnumValue must have a name.", "name" );

            Name = name;
        }

        /// <summary>
        /// The name that's used to uniquely identify this enum value.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// The actual value being stored.
        /// </summary>
        public T Value { get; set; }

        /// <summary>
        /// Convert to a string, which by default will yield the Name value.
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // default(EnumValue<T>) has a null Name, so this throws NullReferenceException for an
            // unset value rather than returning an empty string.
            return Name.ToString();
        }

        /// <summary>
        /// An explicit case to return an EnumValue type as the generic value. This will fail for reference types contained in the Value.
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator T( EnumValue<T> value )
        {
            return value.Value;
        }

        /// <summary>
        /// An explicit cast to obtain the Name property from an EnumValue
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static explicit operator string( EnumValue<T> value )
        {
            // Name has a public setter and is null on a default struct, so the check is repeated
            // here instead of relying on the constructor.
            if ( string.IsNullOrEmpty( value.Name ) )
            {
                throw new InvalidOperationException( "EnumValue name not defined" );
            }

            return value.Name;
        }
    }
}
