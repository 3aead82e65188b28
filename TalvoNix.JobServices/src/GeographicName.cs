/*
 * Builds a static, read-only catalog of countries and their subdivisions from the
 * GeographicCaptions resource set for the current UI culture, loaded on first use. Each resource
 * key becomes an ID by adding the "@Geo_" prefix. IDs exactly as long as the prefix plus two
 * characters are countries, and longer IDs are children of the country whose ID is their first
 * prefix-plus-two characters. Load runs once under a double-checked lock; on any exception the
 * lists become empty and the error is logged. Every public static getter calls Load before reading
 * the caches.
 */
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Resources;
using TalvoNix.UserInterface;

namespace TalvoNix.JobServices
{
	public class GeographicName
	{
		public static readonly string GeographicIdPrefix = "@Geo_";

		/// <summary>Two alpha characters prefixed with the GeographicIdPrefix.</summary>
		private static readonly int CountryIdLength = GeographicIdPrefix.Length + 2;
		private static GeographicName[] _Countries;
		private static GeographicName[] _States;
		private static Dictionary<string, GeographicName[]> _StatesByCountryID;
		private static Dictionary<string, GeographicName> _GeographicNamesByID;
		private static GeographicName[] _Empty = new GeographicName[0];
		private static readonly object _LoadLock = new object();
		
		public string ID { get; private set; }
		public string Caption { get; private set; }
		public GeographicName Parent { get; private set; }

		private GeographicName(string id, string caption) : this(id, caption, null) { }

		private GeographicName(string id, string caption, GeographicName parent)
		{
			this.ID = id;
			this.Caption = caption;
			this.Parent = parent;
		}

		public override string ToString()
		{
			if(Parent != null)
			{
				return string.Format("{0} ({1})", Caption, Parent.Caption);
			}
			return Caption;
		}

		/// <summary>
		/// A null or unknown ID returns null.
		/// </summary>
		public static GeographicName LoadFromID(string id) 
		{
			Load();
			GeographicName retVal = null;
			if (id != null)
			{
				_GeographicNamesByID.TryGetValue(id, out retVal);
			}
			return retVal;
		}

		public static string GetCaption(string id)
		{
			GeographicName geName = LoadFromID(id);
			if(geName != null)
				return geName.Caption;
			
			// An unknown ID is returned unchanged as its own caption.
			return id;
		}

		public static GeographicName[] GetCountries()
		{
			Load();
			return _Countries;
		}

		public static GeographicName[] GetStates()
		{
			Load();
			return _States;
		}

		public static GeographicName[] GetStates(string countryId)
		{
			// A null or unknown country, or a country without children, gets the shared empty
			// array, never null.
			Load();
			GeographicName[] retVal = null;
			if (countryId != null)
			{
				_StatesByCountryID.TryGetValue(countryId, out retVal);
			}
			if (retVal == null)
			{
				retVal = _Empty;
			}
			return retVal;
		}

		private static void Load()
		{
			// Fast path without the lock; the second check inside the lock stops two threads from
			// both building the caches.
			if(_Countries != null)
				return;
			lock(_LoadLock)
			{
			if(_Countries != null)
				return;
				
			try
			{
				var rm = GeographicCaptions.ResourceManager;
				// The resource set is read for the UI culture in effect on the first call, and the
				// result stays cached for the life of the process.
				var cItr = from DictionaryEntry r in 
							 		 rm.GetResourceSet(CultureInfo.CurrentUICulture, true, true).OfType<DictionaryEntry>()
								 select new KeyValuePair<string, string>(r.Key.ToString(), r.Value.ToString());
								 
				var resources = cItr.ToDictionary(r => r.Key, r => r.Value);
				
				_GeographicNamesByID = new Dictionary<string, GeographicName>(resources.Count);
				foreach(var cp in resources)
				{
					var id = (GeographicIdPrefix + cp.Key);
					var cn = new GeographicName(id, cp.Value);
					_GeographicNamesByID.Add(id, cn);
				}
				
				var parentToChildIDs = new Dictionary<string, List<GeographicName>>();
				foreach(var cnu in _GeographicNamesByID.Values)
				{
					if(cnu.ID.Length > CountryIdLength)
					{
						var pId = cnu.ID.Substring(0, CountryIdLength);
						// If the parent country key is absent, the indexer throws and the catch
						// below resets the lists.
						var p = _GeographicNamesByID[pId];
						cnu.Parent = p;
						List<GeographicName> childIds;
						if(!parentToChildIDs.TryGetValue(pId, out childIds))
						{
							childIds = new List<GeographicName>();
							parentToChildIDs.Add(pId, childIds);
						}
						// The per-country lists hold new copies without a Parent, so their
						// ToString shows the caption alone, while entries in _States keep the
						// parent country.
						childIds.Add(new GeographicName(cnu.ID, cnu.Caption));
					}
				}
				// Sorting on the combined string orders children by country caption first, then by
				// their own caption.
				_States = (from GeographicName x in _GeographicNamesByID.Values
							  where x.Parent != null
								orderby string.Format("{0}   {1}", x.Parent.Caption, x.Caption)
								select x).ToArray();
				_StatesByCountryID = (from x in parentToChildIDs
								let stateItr =  from s in x.Value
												orderby s.Caption
												select s
								select new { x, stateItr })
									.ToDictionary(x => x.x.Key, x => x.stateItr.ToArray());
				// _Countries is assigned last because the unlocked check at the top treats a
				// non-null _Countries as a finished load.
				_Countries = (from GeographicName x in _GeographicNamesByID.Values
							 	where x.Parent == null
								orderby x.Caption
								select x).ToArray();
						
			}
			catch(Exception ex)
			{
				// _Countries is again set last, so after a failure later calls see empty arrays
				// and do not retry the load.
				_States = _Empty;
				_StatesByCountryID = new Dictionary<string, GeographicName[]>();
				_Countries = _Empty;
				UtilityServices.Configuration.LogManager.Log(ex);
			}
			}
		}
	}
}
