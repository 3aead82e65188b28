using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using DevExpress.Data;
using TalvoNix.UtilityServices.Configuration;

namespace TalvoNix.JobServices
{
	#region BusinessObjectEventArgs

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class BusinessObjectEventArgs : EventArgs, IComparable
	{
		#region Fields

		/// <summary>
		/// The object affected
		/// </summary>
		protected BusinessObject mAffectedBusinessObject;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public BusinessObjectEventArgs( BusinessObject affectedBusinessObject )
		{
			mAffectedBusinessObject = affectedBusinessObject;
		}

		#endregion

		#region Properties

		/// <summary>
		/// The final object affected
		/// </summary>
		public BusinessObject AffectedBusinessObject
		{
			get { return mAffectedBusinessObject; }
		}

		#endregion

		#region IComparable Members

		/// <summary>
		/// A comparison method used for sorting the delegates
		/// </summary>
		public virtual int CompareTo( object obj )
		{
			// Anything other than a Guid or a BusinessObjectEventArgs compares as less than, so
			// mixed lists sort with those items last in relation to this one.
			int result = -1;

			if ( obj is Guid )
			{
				// Comparing against a bare Guid lets a sorted list be searched by UID alone, for
				// example with a binary search.
				result = mAffectedBusinessObject.UID.CompareTo( obj );
			}
			else if ( obj is BusinessObjectEventArgs )
			{
				result = mAffectedBusinessObject.UID.CompareTo( ( ( BusinessObjectEventArgs )obj ).mAffectedBusinessObject.UID );
			}

			return result;
		}
		#endregion
	}

	#endregion

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class BusinessObjectUpdatedEventArgs : BusinessObjectEventArgs, IComparable
	{
		[Serializable]
		public class Column
		{
			private string mColumnName;
			private object mOldValue;
			private object mNewValue;
			private bool mIsChanged;

			public Column( string columnName, object oldValue, object newValue )
			{
				mColumnName = columnName;
				mOldValue = oldValue;
				mNewValue = newValue;

				// The flag is fixed at construction. A column created with equal old and new
				// values starts unchanged, but it can still report IsChanged later if NewValue is
				// reassigned.
				mIsChanged = !Object.Equals( mOldValue, mNewValue );
			}

			public Column Clone()
			{
				// A plain constructor call would recompute the flag from the values and lose a
				// sticky true. Copying mIsChanged keeps it.
				return new Column( mColumnName, mOldValue, mNewValue ) { mIsChanged = mIsChanged };
			}

			public string ColumnName
			{
				get { return mColumnName; }
			}

			public object OldValue
			{
				get { return mOldValue; }
			}

			public object NewValue
			{
				get { return mNewValue; }
				set { mNewValue = value; }
			}

			public bool IsChanged
			{
				// Once a column has been seen as changed it stays changed, even if a later
				// NewValue equals OldValue again. For example, old 5 set to 7 and then back to 5
				// still reports changed.
				get { return ( mIsChanged || !Object.Equals( mOldValue, mNewValue ) ); }
			}
		}

		#region Fields

		private Hashtable mColumns = new Hashtable();
		#endregion

		#region Constructors

		public BusinessObjectUpdatedEventArgs( BusinessObject bo ) :
			base( bo )
		{ }

		public BusinessObjectUpdatedEventArgs( BusinessObject bo, string columnName, object oldValue, object newValue ) :
			this( bo )
		{
			mColumns[ columnName ] = new Column( columnName, oldValue, newValue );
		}

		public BusinessObjectUpdatedEventArgs( BusinessObject bo, Hashtable updatedColumns ) :
			this( bo )
		{
			if ( updatedColumns != null )
			{
				// Only the table is copied; the Column objects inside are shared with the source
				// table. This is why Combine clones the columns it adds, and also why updating
				// NewValue on an existing column is seen by every args object holding it.
				mColumns = ( Hashtable )updatedColumns.Clone();
			}
		}

		#endregion

		#region Methods

		public BusinessObjectUpdatedEventArgs Clone()
		{
			// The clone shares its Column instances with this object, because the constructor
			// copies only the table.
			return new BusinessObjectUpdatedEventArgs( mAffectedBusinessObject, mColumns );
		}

		/// <summary>
		/// Cumulation of updated column infomation from the two received BusinessObjectUpdatedEventArgs
		/// </summary>
		/// <param name="newerArgs"></param>
		public void Combine( BusinessObjectUpdatedEventArgs newerArgs )
		{
			// For a column present in both, the older OldValue is kept and only NewValue is taken
			// from newerArgs. So A→B followed by B→C becomes A→C.
			foreach ( Column newColumn in newerArgs.mColumns.Values )
			{
				Column column = ( Column )mColumns[ newColumn.ColumnName ];
				if ( column != null )
				{
					// This writes through to a Column that may be shared with the args it was
					// cloned from.
					column.NewValue = newColumn.NewValue;
				}
				else
				{
					column = newColumn.Clone(); //Always copy the column because we could be sharing them with other objects
					mColumns[ column.ColumnName ] = column;
				}
			}
		}

		#endregion

		#region Properties

		public BusinessObject UpdatedObject
		{
			get { return mAffectedBusinessObject; }
		}

		public ICollection ColumnNames
		{
			get { return mColumns.Keys; }
		}

		public ICollection Columns
		{
			get { return mColumns.Values; }
		}

		public Column GetColumn( string columnName )
		{
			return ( Column )mColumns[ columnName ];
		}

		public object GetOldValue( string columnName )
		{
			// Throws NullReferenceException when the column name is not present; call Contains
			// first if unsure.
			return GetColumn( columnName ).OldValue;
		}

		public object GetNewValue( string columnName )
		{
			return GetColumn( columnName ).NewValue;
		}

		public bool IsChanged( string columnName )
		{
			Column column = ( Column )mColumns[ columnName ];
			// An unknown column name counts as unchanged rather than throwing.
			return ( column != null && column.IsChanged );
		}

		public bool IsChanged( params string[] columnNames )
		{
			return columnNames.Any( name => {
				Column column = ( Column )mColumns[ name ];
				return ( column != null && column.IsChanged );
			} );
		}

		public bool IsChanged( Func<string, bool> predicate )
		{
			return mColumns.OfType<DictionaryEntry>().Any( e =>
				predicate( ( string )e.Key ) && ( ( Column )e.Value ).IsChanged );
		}

		public bool IsChangedExcept( params string[] exceptColumnNames )
		{
			// A column excluded here is skipped even if it changed; Any returns false when there
			// are no columns.
			return Columns.OfType<Column>().Any( x =>
				x.IsChanged && !exceptColumnNames.Contains( x.ColumnName ) );
		}
		public void AddColumn( Column column )
		{
			mColumns[ column.ColumnName ] = column;
		}

		public void AddColumns( ICollection columns )
		{
			foreach ( Column column in columns )
			{
				AddColumn( column );
			}
		}

		public void AddColumns( Hashtable columns )
		{
			AddColumns( columns.Values );
		}

		public bool Contains( string columnName )
		{
			return mColumns.Contains( columnName );
		}

		public bool Contains( params string[] columnNames )
		{
			return columnNames.Any( name => mColumns.Contains( name ) );
		}

		public bool Contains( Func<string, bool> predicate )
		{
			return mColumns.OfType<DictionaryEntry>().Any( e => predicate( ( string )e.Key ) );
		}
		#endregion
	}

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class BusinessObjectCreatedEventArgs : BusinessObjectEventArgs, IComparable
	{
		#region Constructors

		public BusinessObjectCreatedEventArgs( BusinessObject bo ) :
			base( bo )
		{ }

		#endregion

		#region Properties

		public BusinessObject CreatedObject
		{
			get { return mAffectedBusinessObject; }
		}

		#endregion
	}

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class BusinessObjectDeletedEventArgs : BusinessObjectEventArgs, IComparable
	{
		#region Fields
		Guid mUid;
		#endregion

		#region Constructors

		public BusinessObjectDeletedEventArgs( BusinessObject bo, Guid uid ) :
			base( bo )
		{
			mUid = uid;
		}

		#endregion

		#region Properties

		public BusinessObject DeletedObject
		{
			get { return mAffectedBusinessObject; }
		}
		#endregion

		#region IComparable Members

		/// <summary>
		/// Deleted args compare by the stored UID instead of the object's UID, so searching by Guid
		/// works even when the affected object is null.
		/// </summary>
		public override int CompareTo( object obj )
		{
			int result = -1;

			if ( obj is Guid )
			{
				result = UID.CompareTo( obj );
			}
			else if ( obj is BusinessObjectDeletedEventArgs )
			{
				result = UID.CompareTo( ( ( BusinessObjectDeletedEventArgs )obj ).UID );
			}

			return result;
		}

		#endregion

		public Guid UID
		{
			get { return mUid; }
		}
	}

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class BusinessObjectClonedEventArgs
	{
		#region Constructors

		public BusinessObjectClonedEventArgs( BusinessObject source, BusinessObject destination, bool isOverwrite )
		{
			// Only UIDs and the factory are kept, not the objects themselves. Source and
			// destination must both have an attached job here, or the constructor throws.
			Factory = destination.Factory;

			SourceJobUID = source.JobAttachedTo.UID;
			SourceBusinessObjectUID = source.UID;

			DestinationJobUID = destination.JobAttachedTo.UID;
			DestinationBusinessObjectUID = destination.UID;

			IsOverwrite = isOverwrite;
		}
		#endregion

		#region Properties

		public BusinessObjectFactory Factory { get; private set; }

		public Guid SourceJobUID { get; private set; }

		public Guid SourceBusinessObjectUID { get; private set; }

		public Guid DestinationJobUID { get; private set; }

		public Guid DestinationBusinessObjectUID { get; private set; }

		public Job GetSourceJob()
		{
			return JobFactory.GetFactory().GetJob( SourceJobUID );
		}

		public BusinessObject GetSourceBusinessObject()
		{
			return GetBusinessObject( Factory, SourceJobUID, SourceBusinessObjectUID );
		}

		public Job GetDestinationJob()
		{
			return JobFactory.GetFactory().GetJob( DestinationJobUID );
		}

		public BusinessObject GetDestinationBusinessObject()
		{
			return GetBusinessObject( Factory, DestinationJobUID, DestinationBusinessObjectUID );
		}

		public bool IsOverwrite { get; private set; }

		private static BusinessObject GetBusinessObject( BusinessObjectFactory factory, Guid jobUid, Guid businessObjectUid )
		{
			Job job = JobFactory.GetFactory().GetJob( jobUid );
			// Returns null instead of loading a job that is not in memory, so the
			// Get...BusinessObject methods can return null.
			if ( job == null || ( !job.IsLoaded ) )
			{
				return null;
			}

			return factory.GetBusinessObject( job, businessObjectUid );
		}

		#endregion
	}

	/// <summary>
	/// An event-argument class
	/// </summary>
	[Serializable]
	public class ViewColumnUpdatedEventArgs : EventArgs
	{
		#region Fields

		private double mFactor;
		private bool mRefreshOnly;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public ViewColumnUpdatedEventArgs( double factor )
		{
			mFactor = factor;
			mRefreshOnly = false;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		public ViewColumnUpdatedEventArgs()
		{
			// The parameterless form means refresh only. Factor is forced to 1 so the column width
			// is not scaled.
			mFactor = ( double )1;
			mRefreshOnly = true;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Factor applied to current column width when RefreshOnly is false.
		/// 
		/// Always 1 when RefreshOnly is true.
		/// </summary>
		public double Factor { get { return ( mRefreshOnly ) ? ( ( double )1 ) : mFactor; } }

		/// <summary>
		/// If true, the column width stays the same and value of Factor is always 1
		/// </summary>
		public bool RefreshOnly { get { return mRefreshOnly; } }
		#endregion
	}

	#region FastBusinessObjectFieldComparer

	/// <summary>
	/// A business object comparer class
	/// </summary>
	public class FastBusinessObjectFieldComparer : IComparer
	{
		#region Fields

		int[] mColumnIndices;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public FastBusinessObjectFieldComparer( BusinessObjectFactory factory, params string[] columnNames )
		{
			mColumnIndices = new int[ columnNames.Length ];
			for ( int i = 0; i < mColumnIndices.Length; i++ )
			{
				// Throws if a column name is not in the factory's index table, since null cannot
				// be unboxed to int. Indices are resolved once here so Compare avoids name
				// lookups.
				mColumnIndices[ i ] = ( int )factory.mColumnValueIndices[ columnNames[ i ] ];
			}
		}

		#endregion

		#region IComparer Members
		/// <summary>
		/// Used for sorting objects
		/// </summary>
		public int Compare( object x, object y )
		{
			// Non-BusinessObject arguments always give -1, so Compare(x, y) and Compare(y, x) can
			// both be -1. An exception does the same; it is logged rather than allowed to stop the
			// sort.
			int result = -1;
			if ( x is BusinessObject && y is BusinessObject )
			{
				BusinessObject xBo = ( BusinessObject )x;
				BusinessObject yBo = ( BusinessObject )y;
				try
				{
					result = 0;
					// Columns are compared in the order given, and the loop stops at the first one
					// that differs. With no column names, every pair compares equal.
					for ( int i = 0; i < mColumnIndices.Length && result == 0; i++ )
					{
						//Note::This routine is slow compared to not usin BOColumns. The approaches are:
						//  - mantain a list of Columns per BusinessObject (but they are qute sparse becouse all the BOs from the same factory
						//  must share the same columns of that this advantage is lost.
						//  - or in the worst case review the algorithm to sort, only when an item is added a sort is triggered, if possible,
						//  by the insertion algorithm as opposed to adding it at the end and doing and exaustive reoder, this would asoerequire
						//  a custom sorting algorithm. The Array.IndexOf method is also slow but works wiht objects that do not beling to a factory cache,
						//  a good compromise.
						result = Comparer.Default.Compare( xBo.GetColumnValue( mColumnIndices[ i ] ), yBo.GetColumnValue( mColumnIndices[ i ] ) );
					}
				}
				catch ( Exception exc )
				{
					LogManager.Log( Level.Error, exc );
					result = -1;
				}
			}

			return result;
		}

		#endregion
	}

	/// <summary>
	/// A business object comparer class
	/// </summary>
	public class BusinessObjectFieldComparer : IComparer
	{
		#region Fields

		string[] mColumnNames;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public BusinessObjectFieldComparer( params string[] columnNames )
		{
			mColumnNames = columnNames;
		}

		#endregion

		#region IComparer Members
		/// <summary>
		/// Used for sorting objects
		/// </summary>
		public int Compare( object x, object y )
		{
			int result = -1;
			if ( x is BusinessObject && y is BusinessObject )
			{
				BusinessObject xBo = ( BusinessObject )x;
				BusinessObject yBo = ( BusinessObject )y;
				try
				{
					result = 0;
					for ( int i = 0; i < mColumnNames.Length && result == 0; i++ )
					{
						// Column values must be IComparable of the same type, or Comparer.Default
						// throws. That lands in the catch below; a null value sorts before any
						// non-null value.
						result = Comparer.Default.Compare( xBo.GetColumnValue( mColumnNames[ i ] ), yBo.GetColumnValue( mColumnNames[ i ] ) );
					}
				}
				catch ( Exception exc )
				{
					LogManager.Log( exc );
					result = -1;
				}
			}

			return result;
		}

		#endregion

		/// <summary>
		/// A comparer used to compare by certain property
		/// </summary>
		public static readonly BusinessObjectFieldComparer UidComparer = new BusinessObjectFieldComparer( "UID" );

		/// <summary>
		/// A comparer used to compare by certain property
		/// </summary>
		public static readonly BusinessObjectFieldComparer CodeComparer = new BusinessObjectFieldComparer( "Code" );

		/// <summary>
		/// A comparer used to compare by certain property
		/// </summary>
		public static readonly BusinessObjectFieldComparer RowNumberComparer = new BusinessObjectFieldComparer( "RowNumber" );
	}

	/// <summary>
	/// A business object comparer class
	/// </summary>
	public class FastBusinessObjectFieldComparer<T> : IComparer<T>
		where T : BusinessObject
	{
		#region Fields

		int[] mColumnIndices;

		#endregion

		#region Constructors

		/// <summary>
		/// Constructor
		/// </summary>
		public FastBusinessObjectFieldComparer( BusinessObjectFactory factory, params string[] columnNames )
		{
			mColumnIndices = new int[ columnNames.Length ];
			for ( int i = 0; i < mColumnIndices.Length; i++ )
			{
				mColumnIndices[ i ] = ( int )factory.mColumnValueIndices[ columnNames[ i ] ];
			}
		}

		#endregion

		#region IComparer Members
		/// <summary>
		/// Used for sorting objects
		/// </summary>
		public int Compare( T x, T y )
		{
			// No type test is needed here because T is constrained to BusinessObject. A null
			// argument throws inside the try and yields -1.
			int result = -1;
			try
			{
				result = 0;
				for ( int i = 0; i < mColumnIndices.Length && result == 0; i++ )
				{
					//Note::This routine is slow compared to not usin BOColumns. The approaches are:
					//  - mantain a list of Columns per BusinessObject (but they are qute sparse becouse all the BOs from the same factory
					//  must share the same columns of that this advantage is lost.
					//  - or in the worst case review the algorithm to sort, only when an item is added a sort is triggered, if possible,
					//  by the insertion algorithm as opposed to adding it at the end and doing and exaustive reoder, this would aso erequire
					//  a custom sorting algorithm. The Array.IndexOf method is also slow but works wiht objects that do not beling to a factory cache,
					//  a good compromise.
					result = Comparer.Default.Compare( x.GetColumnValue( mColumnIndices[ i ] ), y.GetColumnValue( mColumnIndices[ i ] ) );
				}
			}
			catch ( Exception exc )
			{
				LogManager.Log( Level.Error, exc );
				result = -1;
			}

			return result;
		}

		#endregion

	}

	#endregion

	/// <summary>
	/// Exception thronw when the BusinessObject object can't be deleted because
	/// of related objects or any other business logic errors.
	/// </summary>
	[Serializable]
	public class BusinessObjectDeleteException : BusinessObjectException
	{
		#region Fields

		bool mIsSilent;

		#endregion

		#region Constructors

		/// <summary>
		/// Silent exceptions carry no message beyond the base default. Callers can use IsSilent to
		/// suppress showing one.
		/// </summary>
		public BusinessObjectDeleteException( bool silent )
		{
			mIsSilent = silent;
		}

		public BusinessObjectDeleteException( string shortMessage, string detailedMessage )
			: base( shortMessage, detailedMessage )
		{
			mIsSilent = false;
		}

		public BusinessObjectDeleteException( string shortMessage )
			: base( shortMessage )
		{
			mIsSilent = false;
		}


		public BusinessObjectDeleteException( string text, Exception ex )
			: base( text, ex )
		{
			mIsSilent = false;
		}

		protected BusinessObjectDeleteException( SerializationInfo info, StreamingContext context ) :
			base( info, context )
		{
			// The key must match the one written in GetObjectData, or deserialization throws.
			mIsSilent = info.GetBoolean( "mIsSilent" );
		}

		#endregion

		#region Methods

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			info.AddValue( "mIsSilent", mIsSilent );
		}


		#endregion

		#region Properties

		public bool IsSilent { get { return mIsSilent; } }

		public override string ToString()
		{
			// The detailed format is used only when detail text exists; otherwise the output is
			// the standard exception text.
			return ( DetailedMessage == null || DetailedMessage == string.Empty ) ?
				base.ToString() :
				string.Format( "{0} - {1}\n{2}\n{3}", GetType().Name, Message, DetailedMessage, StackTrace );
		}

		#endregion
	}

	/// <summary>
	/// Generic exception for BusinessObjects
	/// </summary>
	[Serializable]
	public class BusinessObjectException : ApplicationException
	{
		#region Fields

		private BusinessObject mSourceObject;
		private BusinessObjectFactory mSourceFactory;
		private string mShortText;
		private string mDetailText;

		#endregion

		#region Serialization

		public override void GetObjectData( SerializationInfo info, StreamingContext context )
		{
			base.GetObjectData( info, context );
			// Stored as "jobUID|tableName|objectUID" text instead of the object itself, so the
			// exception stays serializable. The deserializing constructor splits this string on
			// '|' and expects the three parts in exactly this order.
			info.AddValue( "mSourceObject", mSourceObject == null ? null : string.Format( "{0}|{1}|{2}", mSourceObject.JobAttachedTo.UID, mSourceObject.mFactory.TableName, mSourceObject.UID ) );
			info.AddValue( "mSourceFactory", mSourceFactory == null ? null : mSourceFactory.TableName );
			info.AddValue( "mShortText", mShortText );
			info.AddValue( "mDetailText", mDetailText );
		}

		protected BusinessObjectException( SerializationInfo info, StreamingContext context ) :
			base( info, context )
		{
			// If the job is missing or not loaded on the receiving side, SourceObject comes back
			// null even though it was set when thrown. The same applies when no factory matches
			// the table name.
			string objText = info.GetString( "mSourceObject" );
			string facText = info.GetString( "mSourceFactory" );
			mShortText = info.GetString( "mShortText" );
			mDetailText = info.GetString( "mDetailText" );

			if ( objText != null )
			{
				// Index 0 is the job UID, 1 the factory table name and 2 the object UID. This must
				// stay in step with the format written in GetObjectData.
				string[] objFactory = objText.Split( '|' );
				Job j = JobFactory.GetFactory().GetJob( new Guid( objFactory[ 0 ] ) );
				if ( j != null && j.IsLoaded )
				{
					BusinessObjectFactory bof = BusinessObjectManager.Instance.GetFactory( objFactory[ 1 ] );
					if ( bof != null )
					{
						mSourceObject = bof.GetBusinessObject( j, new Guid( objFactory[ 2 ] ) );
					}
				}
			}
			if ( facText != null )
			{
				mSourceFactory = BusinessObjectManager.Instance.GetFactory( facText );
			}
		}

		#endregion

		#region Constructors
		public BusinessObjectException()
		{ }

		public BusinessObjectException( string text )
			: base( text )
		{ mShortText = text; }

		/// <summary>
		/// 
		/// </summary>
		/// <param name="text">message of the exception</param>
		/// <param name="ex">cause of the exceptioon</param>
		public BusinessObjectException( string text, Exception ex )
			: base( text, ex )
		{ mShortText = text; }

		public BusinessObjectException( string shortText, string detailText )
			: base( shortText )
		{
			mShortText = shortText;
			mDetailText = detailText;
		}
		#endregion

		#region Methods

		public BusinessObjectException( BusinessObject sourceObject, BusinessObjectFactory sourceFactory )
			: this( sourceObject, sourceFactory, null )
		{ }
		public BusinessObjectException( BusinessObject sourceObject, BusinessObjectFactory sourceFactory, string text )
			: this( sourceObject, sourceFactory, text, null )
		{ }
		public BusinessObjectException( BusinessObject sourceObject, BusinessObjectFactory sourceFactory, string text, Exception ex )
			: base( text, ex )
		{
			mSourceObject = sourceObject;
			mSourceFactory = sourceFactory;
			mShortText = text;
		}
		#endregion

		#region Properties
		public BusinessObject SourceObject { get { return mSourceObject; } }

		public BusinessObjectFactory SourceFactory { get { return mSourceFactory; } }

		/// <summary>
		/// The short text takes priority. If it is null, the inner exception's message is used, and
		/// only then the base message. The constructors taking only source object and factory pass
		/// null text, so they fall through to this chain.
		/// </summary>
		public override string Message { get { return mShortText ?? ( this.InnerException != null ? this.InnerException.Message : base.Message ); } }
		public string DetailedMessage { get { return mDetailText; } }
		#endregion
	}
}
