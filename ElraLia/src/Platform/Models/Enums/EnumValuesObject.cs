using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace ElraLia.Platform.Models.Enums
{
    /// <summary>
    /// A base object which allows us to duplicate enum-behaviours, but in an inherited model.
    /// 
    /// This is as close as we can get to using our own enum type, and provides us with the ability to convert from our
    /// explicit enum type to any generic type (e.g. a plain INT value).
    /// 
    /// Allows us to define how an application should look. At the same time, we can set the value of each of these individual
    /// enums to pull from the database dynamically, allowing us to provide maintainability to our static data, while still providing
    /// us with an application programming interface.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public abstract class EnumValuesObject< T > : IEnumerable< EnumValue< T >>
    {
        /// <summary>
        /// This method takes the name passed and creates a binding entry using the value supplied.
        /// 
        /// Allows us to "set" the enumerated items that exist as properties on this object, and provide
        /// a way to marry a database enumerated table directly with this static-typed interface.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns>
        /// Returns the enum entry. Note that this enum entry will also bind on a public property of the same name if one exists, otherwise it will maintain a pseudo-
        /// associative list internally for retrieval.
        /// </returns>
        public EnumValue< T > Set( string name, T value )
        {
            // The entry is built before binding, so an empty name throws before any property or
            // lookup entry is touched.
            var entry = new EnumValue< T >( value, name );

            // The match is case-sensitive and covers only public instance members. The member must
            // be typed EnumValue<T>, or SetValue throws. Subclasses declare these properties with
            // protected setters, and this reflection call is what assigns them.
            var property = GetType().GetProperty( name, BindingFlags.Public | BindingFlags.Instance );
            if ( null != property )
            {
                property.SetValue( this, entry );
            }
            else
            {
                // Fields are only tried when no property has the name, so a property wins if both
                // exist.
                var field = GetType().GetField( name, BindingFlags.Public | BindingFlags.Instance );
                if ( null != field )
                {
                    field.SetValue( this, entry );
                }
            }

            // Every name is recorded here, whether or not a member matched, so enumeration and the
            // indexer see all hydrated entries. Repeating a name overwrites the earlier entry.
            _dictionary[ name ] = new EnumValue< T>( value, name );

            return entry;
        }

        /// <summary>
        /// A runtime search for an enum entry by Name (e.g. obj[ "BenchmarkApprover" ]).
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public EnumValue< T >? this [ string name ]
        {
            get
            {
                // SingleOrDefault with exact, case-sensitive name equality. A name that differs
                // only in case falls through to the lookup.
                var property =
                    GetType().GetProperties( BindingFlags.Public | BindingFlags.Instance ).SingleOrDefault(
                      p => p.Name == name );

                if ( null == property )
                {
                    if ( _dictionary.ContainsKey( name ) )
                        return _dictionary[ name ];

                    // An unknown name yields null instead of throwing, which is why the indexer
                    // returns a nullable.
                    return null;
                }

                // The boxed EnumValue<T> unboxes to the nullable. A property that was never
                // hydrated returns a default struct with a null Name, not null.
                return ( EnumValue< T >? ) property.GetValue( this );
            }
        }

        /// <summary>
        /// Convenience method for hydrating (setting) this enum bank with arbitrary values retrieved dynamically through a database query. This allows us to control the static nature of the
        /// enum banks, while keeping the actual data maintenance contained within that static environment (database). Altering the base data alters this object.
        /// </summary>
        /// <typeparam name="TAnon"></typeparam>
        /// <param name="anonymous"></param>
        /// <param name="nameMemberExpr">
        /// Which member of the anonymous class will provide the name for this object, be aware that no two names can exist, and names should be unique.
        /// </param>
        /// <param name="valueMemberExpr">
        /// Which member of the anonymous class will provide the value for this object, be aware that this value can change, and multiple names should unique connect to the same value
        /// (e.g. if the value is relative).
        /// </param>
        public void Hydrate< TAnon >( IEnumerable< TAnon > anonymous, Expression< Func< TAnon, string >> nameMemberExpr, Expression< Func< TAnon, T >> valueMemberExpr )
        {
            // The selectors must be plain member accesses such as items => items.Key. Anything
            // else fails the assert in debug builds and throws NullReferenceException below in
            // release builds.
            var nameMemberExprProp = nameMemberExpr.Body as MemberExpression;
            Debug.Assert( null != nameMemberExprProp, "nameMemberExpr refers to a method, not a property." );

            var namePropInfo = nameMemberExprProp.Member as PropertyInfo;
            var nameFieldInfo = nameMemberExprProp.Member as FieldInfo;

            Debug.Assert( null != namePropInfo || null != nameFieldInfo, "nameMemberExpr does not refer to a field or property.");

            // Only the member names are kept. The actual values are read per item by reflection in
            // the overload below.
            string nameMember = namePropInfo != null
                                  ? namePropInfo.Name
                                  : nameFieldInfo.Name;

            var valueMemberExprProp = valueMemberExpr.Body as MemberExpression;
            Debug.Assert( null != valueMemberExprProp, "valueMemberExprPropInfo refers to a method, not a property." );

            var valuePropInfo = valueMemberExprProp.Member as PropertyInfo;
            var valueFieldInfo = valueMemberExprProp.Member as FieldInfo;

            Debug.Assert( null != valuePropInfo || null != valueFieldInfo, "valueMemberExpr does not refer to a field or property." );

            string valueMember = valuePropInfo != null
                                  ? valuePropInfo.Name
                                  : valueFieldInfo.Name;

            // Via reflection actually set the values.
            Hydrate( anonymous, nameMember, valueMember );
        }

        /// <summary>
        /// nameMember and valueMember are matched case-sensitively against each item's public
        /// properties first, then its public fields. The name must be a string and the value must
        /// unbox to T, or the casts throw.
        /// </summary>
        public void Hydrate( IEnumerable anonymous, string nameMember, string valueMember )
        {
            // Items are processed in order, so a later item with the same name replaces the
            // earlier one.
            foreach ( var item in anonymous )
            {
                var properties = item.GetType().GetProperties();
                var fields = item.GetType().GetFields();

                string name = null;
                var value = default( T );
                foreach ( var p in properties )
                {
                    if ( p.Name == nameMember )
                    {
                        name = ( string ) p.GetValue( item );
                    }
                    if ( p.Name == valueMember )
                    {
                        value = ( T ) p.GetValue( item );
                    }
                    // Stops scanning once both are found. A value equal to default(T), such as 0L,
                    // never counts as found, so the scan simply runs to the end without losing the
                    // value.
                    if ( !string.IsNullOrEmpty( name ) && !Equals( value, default( T ) ) )
                    {
                        break;
                    }
                }
                // Fields are still scanned after properties, so a field with the same member name
                // overrides a value already taken from a property.
                foreach ( var f in fields )
                {
                    if ( f.Name == nameMember )
                    {
                        name = ( string ) f.GetValue( item );
                    }
                    if ( f.Name == valueMember )
                    {
                        value = ( T ) f.GetValue( item );
                    }
                    if ( !string.IsNullOrEmpty( name ) && !Equals( value, default( T ) ) )
                    {
                        break;
                    }
                }

                // A missing or empty name rejects the whole item, and entries set before it stay
                // in place. A missing value is not checked and leaves default(T).
                if ( string.IsNullOrEmpty( name ) )
                    throw new ArgumentException( "Invalid hydration", "nameMember" );

                Set( name, value );
            }
        }
        #region Implementation of IEnumerable

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        public IEnumerator< EnumValue< T >> GetEnumerator()
        {
            // Yields the lookup entries rather than the properties, so names without a matching
            // property are included. No particular order is guaranteed.
            return _dictionary.Select( d => d.Value ).GetEnumerator();
        }

        /// <summary>
        /// Returns an enumerator that iterates through a collection.
        /// </summary>
        /// <returns>
        /// An <see cref="T:System.Collections.IEnumerator"/> object that can be used to iterate through the collection.
        /// </returns>
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        /// <summary>
        /// Keyed by exact name with the default ordinal comparer. It holds separate copies of the
        /// entries that Set builds.
        /// </summary>
        private readonly Dictionary< string, EnumValue< T >> _dictionary = new Dictionary< string, EnumValue< T >>();
    }
}
