/*
 * Keeps the GCS configuration as nested dictionaries, cached in a JSON file, filled by an
 * IGcsRequester and read through the query methods. The constructor reads tilde-separated metadata
 * lines from Version.txt to find the previously saved file and loads it into m_writeCache. If that
 * metadata does not say Cache~true, it deletes the cache files instead. Requester events drive
 * updates: onUpdate converts the API's section list and replaces m_writeCache, and onUpdateDone
 * saves it and rewrites Version.txt. Queries read only m_readCache, which is copied from
 * m_writeCache when a sync is pending and lockStatus has been set to false.
 */
using System;
using System.IO;
using System.Diagnostics;

using UnityEngine ;

using System.Collections ;
using System.Collections.Generic ;

namespace com.cytera.mobile.gcs {

	internal class GcsResponseHandlerJson : IGcsResponseHandler {

		private IGcsRequester			m_requester		;
		protected GcsSettings			m_settings		;
		protected string				m_directoryPath = null	;
		protected string				m_pathsFilename = null	;
		/// <summary>
		/// Snapshot that every query reads; it stays null until SyncReadCache first runs, so
		/// queries return null before then.
		/// </summary>
		protected IDictionary<string, object>			m_readCache		;
		/// <summary>
		/// Latest data, either loaded from disk or converted from the server; it is what
		/// CompleteUpdate saves and what SyncReadCache copies from.
		/// </summary>
		protected IDictionary<string, object>			m_writeCache	;
		/// <summary>
		/// Set by onServerUpdateNewer to the newer server time and written as the Last Modified
		/// line of Version.txt.
		/// </summary>
		private DateTime				m_lastModified	;
		/// <summary>
		/// Response time reported through onServerResponded, written as the Server Time line.
		/// </summary>
		private DateTime				m_serverTimestamp ;

#region Initialization
		public GcsResponseHandlerJson ( GcsSettings settings )		{
			m_settings			= settings ;
			//	Assume no cache initially
			needToSyncRead		= true ;
			isUpdating			= false;
			// Ends in a slash so file names can be appended directly, and
			// buildPathsFilenameContent strips exactly this prefix to store relative paths.
			m_directoryPath		= DMUtils.GetAppDataPathCache() + "/GCS/";
			GCS.debugLog ( "Directory path = " + m_directoryPath );
			GCS.debugLog ( "calling CreateDirectory" ) ;
			Directory.CreateDirectory( m_directoryPath ) ;
			GCS.debugLog ( "done calling CreateDirectory" ) ;
			
			// Metadata file of Key~value lines, read by extractFromPathsFilenameContent and
			// rewritten after each successful save.
			m_pathsFilename = m_directoryPath + "Version.txt";

			// This is resolved from Version.txt before the Cache check, so it names the previously
			// saved file. Without a WritePath line it is GCSCache.db in the cache directory.
			string writePath = getWritePath() ;
			
			// When the metadata is absent or lacks Cache~true, the recorded file and both default
			// names are removed, and m_writeCache stays null so no old data is loaded.
			if (!fileOnDiskIsCache ())
			{
				deleteFileOnDisk( writePath ) ;
				string filePath = m_directoryPath + "GCS.db";
				deleteFileOnDisk( filePath );
				filePath = m_directoryPath + "GCSCache.db";
				deleteFileOnDisk( filePath );
			} else {
				// Null if the file is missing, unreadable or not a JSON object; the constructor
				// only logs that case.
				m_writeCache = ingestCacheFromDisk( writePath );
			}

			if ( m_writeCache == null )
			{
				GCS.debugLog ( "No cache was read in from disk." );
			}
			else
			{
				int iNumSections = m_writeCache.Keys.Count;
				GCS.debugLog ( "Read in cache with " + iNumSections.ToString() +  "sections" );
			}
		}
		
		private string status { get; set ; }


		/// <summary>
		/// True at start and after each successful save, cleared by SyncReadCache; queries sync
		/// only while this and okToSwitchPath are both true.
		/// </summary>
		private bool needToSyncRead			{ get; set ; }
		/// <summary>
		/// Starts false, so queries never copy the write cache until lockStatus is assigned false.
		/// </summary>
		private bool okToSwitchPath			{ get; set ; }
		public  DateTime lastModified {
			get {
				return m_lastModified ;
			}
			private set {
				m_lastModified = value ;
			}
		}
	

		/// <summary>
		/// True from UpdateCache until CompleteUpdate saves successfully; a failed save leaves it
		/// true.
		/// </summary>
		public bool isUpdating { get ; private set ; }


		public IGcsRequester requester	{
			private get {
				return m_requester ;
			}
			// Assigning hooks all five requester events to this object's handlers; the finalizer
			// removes them again.
			set {
				m_requester	= value ;
				m_requester.UpdateCallback				+=	onUpdate 				;
				m_requester.UpdateCompleteCallback		+=	onUpdateDone			;
				m_requester.StatusDoneCallback			+= 	onRequestDone			;
				m_requester.UpdateServerModifiedCallback+=	onServerUpdateNewer		;
				m_requester.ServerRespondedCallback	 	+=	onServerResponded		;
			}
		}

		~GcsResponseHandlerJson()	{
			if ( m_requester != null )	{
				m_requester.UpdateCallback				-=	onUpdate 				;
				m_requester.UpdateCompleteCallback		-=	onUpdateDone			;
				m_requester.StatusDoneCallback			-= 	onRequestDone			;
				m_requester.UpdateServerModifiedCallback-=	onServerUpdateNewer		;
				m_requester.ServerRespondedCallback	 	-=	onServerResponded		;
			}
		}
#endregion

#region EventCallbacks
		// These represent our side of the code to respond to events expected from the requester.

		internal bool onUpdate ( IDictionary<string, object> data, EventArgs args )	{
			UpdateCache ( data ) ;
			return true ;
		}

		internal void onUpdateDone ( EventArgs args )		{
			CompleteUpdate() ;
		}
		
		internal void onRequestDone ( EventArgs args )		{
			status = "done" ;
		}

		/// <summary>
		/// Reports whether the server data is newer than the Last Modified time in Version.txt, and
		/// if so records the server time for the next save. With no such line the fallback time is
		/// in year 1, so any server time counts as newer; an equal time returns false.
		/// </summary>
		internal bool onServerUpdateNewer ( DateTime serverTime, EventArgs args )			{
			DateTime lastModified = getLastModifiedFile ();
			if ( DateTime.Compare ( lastModified, serverTime ) < 0 )	{
				this.lastModified	= serverTime ;			//	Set it on this object and then return
				return true ;
			}
			return false ;
		}
		
		internal bool onServerResponded ( DateTime serverTime, EventArgs args )				{
			m_serverTimestamp = serverTime ;

			return true ;
		}


#endregion

#region User Control
		/// <summary>
		/// Assigning true stops queries from syncing, so they keep the current read cache;
		/// assigning false lets the next query pick up a pending update.
		/// </summary>
		public bool lockStatus						{
			set	{
				okToSwitchPath		= !value ;
				GCS.debugLog ( "[ELVOFEN_GCS] cache locked = " + okToSwitchPath ) ;
			}
		}

#endregion

		/// <summary>
		/// Reshapes the API list into section code, then group code, then property code, then a map
		/// holding type and values keyed by language. Items without the needed code or list
		/// children are skipped, and a repeated code overwrites the earlier entry. Example: section
		/// s with group g holding property p of type numeric and value "3" for en becomes
		/// {s:{g:{p:{type:numeric, values:{en:"3"}}}}}. A null list gives null.
		/// </summary>
		private static IDictionary<string, object> ConvertApiV1 ( IList sections )				{
			if ( sections == null )
				return null;

			IDictionary<string, object> returnMap = new Dictionary<string, object>() ;
			foreach ( object potentialSection in sections )		{
				IDictionary sectionMap	= potentialSection as IDictionary ;
				if ( sectionMap != null 
				     && sectionMap.Contains ( "code" )
				     && sectionMap.Contains ( "propertyGroups" )
				     && sectionMap["propertyGroups"] is IList		)			{
					string sectionCode		= sectionMap["code"] as string ;
					IDictionary<string, object> sectionObj		= new Dictionary<string, object>() ;

					IList propertyGroups	= sectionMap["propertyGroups"] as IList ;
					if ( propertyGroups != null )			{
						foreach ( object potentialPropertyGroup in propertyGroups )			{
							IDictionary propertyGroupMap = potentialPropertyGroup as IDictionary ;
							if ( propertyGroupMap != null
							     && propertyGroupMap.Contains ( "code" )
							     && propertyGroupMap.Contains ( "properties" )
							     && propertyGroupMap["properties"] is IList )		{
							    string propertyGroupCode		= propertyGroupMap["code"] as string ;
							    IDictionary<string, object> propertyGroupObj	= new Dictionary<string, object>() ;
								foreach ( object potentialProperty in ( propertyGroupMap["properties"] as IList ) )		{
									IDictionary propertyMap			= potentialProperty as IDictionary ;
									if ( propertyMap != null 
									    && propertyMap.Contains ( "code" )
									    && propertyMap.Contains ( "values" )
										&& propertyMap["values"] is IList )		{
										string propertyCode			= propertyMap["code"] as string ;
										IDictionary<string, object> propertyObj	= new Dictionary<string, object>() ;
										// Type is optional; without it convertToType takes its
										// default case.
										if ( propertyMap.Contains ( "type" ) ) 	{
											propertyObj["type"] 	= propertyMap["type"] ;
										}
										IDictionary<string, object> ValuesObj	= new Dictionary<string, object>() ;
										foreach ( object potentialValue in ( propertyMap["values"] as IList) )		{
											if ( potentialValue is IDictionary )		{
												IDictionary valueMap = potentialValue as IDictionary ;
												 
												if ( valueMap != null 
												    && valueMap.Contains ( "language")
												    && valueMap.Contains ( "value" ) )		{
													string language			= valueMap["language"] as string ;
													// Keyed by language only, so a second entry for the
													// same language replaces the first.
													ValuesObj[language]		= valueMap["value"] ;
												}
											}
										}
										propertyObj["values"]		= ValuesObj ;
										propertyGroupObj[propertyCode]	= propertyObj ;
									}
								}
								sectionObj[propertyGroupCode]	= propertyGroupObj ;
							}
						}
					}
					returnMap[sectionCode]	= sectionObj ;
				}
			}
			return returnMap ;
		}


		/// <summary>
		/// Acts only when the payload holds a sections key. The converted data replaces the whole
		/// write cache rather than merging, and the read cache keeps the old data until the next
		/// sync.
		/// </summary>
		private void UpdateCache ( IDictionary<string, object> mapOfSections )		{
			if ( mapOfSections != null 
				&& mapOfSections.ContainsKey ( "sections" ) )
			{
				IDictionary<string, object> convertedApiV1 = ConvertApiV1 ( mapOfSections["sections"] as IList );
				isUpdating = true;
				m_writeCache = convertedApiV1;
			}
		}

		private void CompleteUpdate ()
		{
			// Resolved from the current Version.txt, so the data overwrites the file the previous
			// save named, or GCSCache.db when no WritePath line exists.
			string writePath = getWritePath() ;
			
			bool success = saveCacheToDisk( writePath, m_writeCache ) ;
			if ( success )
			{
				// Marks the new data for the next query to copy; on failure both flags stay as
				// they were.
				needToSyncRead = true;
				isUpdating = false;
			}
			else
			{
				GCS.debugLog ( "Error writing cache out to disk." );
			}
		}

		/// <summary>
		/// Returns null for a null name, a read failure, a parse failure, or JSON whose top level
		/// is not an object, since the as cast yields null.
		/// </summary>
		private IDictionary<string, object> ingestCacheFromDisk( string filename ) {
			if ( filename == null ) { return null; }
			string jsonStr = null ; 
			try {
				jsonStr = File.ReadAllText ( filename ) ;
			}
			catch ( Exception ) {
				GCS.debugLog ( "Error reading cache file on disk." );
				return null ;
			}
			if ( jsonStr != null )	{
				try {
					IDictionary<string, object> ret = MiniJSON.Json.Deserialize( jsonStr ) as IDictionary<string, object> ;
					GCS.debugLog ( "Returning deserialized cache from disk." );
					return ret ;
				} catch ( Exception ) {
					GCS.debugLog ( "Error encountered deserializing cache on disk." );
				}
			}
			GCS.debugLog ( "Returning null from ingesting cache on disk");
			return null ;
		}

		/// <summary>
		/// The steps run in order: serialize, write the data file, then rewrite Version.txt.
		/// Returning false at an earlier step leaves the old metadata in place.
		/// </summary>
		private bool saveCacheToDisk( string filename, IDictionary<string, object> cache ) {
			string jsonStr = null;
			try {
				jsonStr = MiniJSON.Json.Serialize ( cache ) ;
			} catch ( Exception e ) {
				GCS.debugLog ( "Ran into issues serializing cache to JSON string to write to disk:" + e.Message );
				return false;
			}

			if ( jsonStr == null ) {
				GCS.debugLog ( "Serialized form of cache was null. Not writing to disk.");
				return false;
			}

			try {
				GCS.debugLog ( "Writing serialized cache out to " + filename );
				File.WriteAllText ( filename, jsonStr ) ;
			} catch ( Exception e ) {
				GCS.debugLog ( "Ran into problem serializing cache to disk on device:" + e.Message );
				return false;
			}
			
			//	update path & timestamps			
			string pathFilenameContent = buildPathsFilenameContent( filename ) ;

			// Version.txt is replaced only after the data file write succeeded, so its WritePath
			// names a file holding the new data.
			File.WriteAllText ( m_pathsFilename, pathFilenameContent ) ;

			return true;
		}

		private string buildPathsFilenameContent ( string writePath )		{
			// Removes the cache directory prefix, so the directory path followed by GCSCache.db is
			// stored as GCSCache.db; a path not containing the directory is stored unchanged.
			int directoryIndex = writePath.IndexOf ( m_directoryPath ) ;
			string relativeWritePath	= ( directoryIndex < 0 ) ? writePath : writePath.Remove ( directoryIndex, m_directoryPath.Length ) ;
			// Each key ends at the tilde, and the readers' prefixes Last, Cache and WritePath each
			// match one of these lines. Times are formatted with the current culture, which
			// DateTime.Parse in getLastModifiedFile also uses.
			string content = "Server Time~" + m_serverTimestamp.ToString () 
				+ System.Environment.NewLine + "Version~" + m_settings.gcsAppVersion
				+ System.Environment.NewLine + "Last Modified~" + lastModified.ToString () 
				+ System.Environment.NewLine + "WritePath~" + relativeWritePath
				+ System.Environment.NewLine + "Cache~true" + System.Environment.NewLine ;
			return content ;
		}

		internal DateTime getLastModifiedFile()
		{
			// The prefix Last matches the Last Modified~ line.
			string lastModifiedStr	= extractFromPathsFilenameContent ( "Last" ) ;
						
			if (lastModifiedStr != null)		{
				return DateTime.Parse( lastModifiedStr ) ;
			}
			// Fixed time in year 1, used when the line is missing; it is earlier than any real
			// server time.
			return DateTime.Parse("01/01/0001 01:01:01") ;			// empty file
		}

		private bool fileOnDiskIsCache ()		{
			string isCacheStr = extractFromPathsFilenameContent ( "Cache" ) ;
			// Only the exact text true counts; a missing line or file gives false.
			if ( isCacheStr != null && isCacheStr == "true" ) return true ;
			return false ;
		}

		private void deleteFileOnDisk ( string filename ) {
			if ( filename != null )		{
				// Throws exception on failure. Just try/catch
				try {
					File.Delete ( filename ) ;
				} catch ( Exception ) {
					// No error handling for now, as this is highly unlikely.
				}
			}
		}

		/// <summary>
		/// Joins the directory path with the stored relative name, defaulting to GCSCache.db.
		/// </summary>
		private string getWritePath ()		{
			string writePath = m_directoryPath;
			string writePathValue = extractFromPathsFilenameContent( "WritePath" ) ;
			if ( writePathValue != null ) {
				// The "write path" is a relative path in the filename
				// using m_directoryPath as base
				writePath			+= writePathValue ;
			} else {
				writePath			+= "GCSCache.db" ;
			}
			return writePath ;
		}

		/** Will attempt to extract a value from the GCS metadata "version.txt" file.
		 * For example, "Last" returns the lastModified date.
		 * Will return null on any failure. */
		private string extractFromPathsFilenameContent ( string linePrefix )	{
			string ret = null ; // default
			// A missing file or any read error gives null.
			if ( File.Exists ( m_pathsFilename ) )	{
				try	{
					string [] splitters = { "~" };
					string [] split ;
	
					System.IO.StreamReader sr = File.OpenText( m_pathsFilename ) ;
					string line;
					while ( ( line = sr.ReadLine () ) != null )	{
						// Matches on the raw line's prefix. If several lines match, the last one
						// wins, and only the text between the first and second tilde is returned.
						if ( line.StartsWith ( linePrefix ) )				{
							split = line.Split ( splitters, StringSplitOptions.None );
							if ( split.Length > 1 )						{
								ret = split[ 1 ] ;
							}
						}	
					}
					sr.Close() ;
				}	catch ( Exception e )	{
					UnityEngine.Debug.Log ( "[ELVOFEN_GCS] " + e.Message ) ;
				}
			}
			return ret ;
		}

		/// <summary>
		/// Copies only the top-level section entries, so the section objects are shared. Because
		/// UpdateCache swaps in a new dictionary, later updates still stay out of the read cache
		/// until the next sync.
		/// </summary>
		private void SyncReadCache()	{
			if ( m_readCache != null )			{
				m_readCache	= null ;
			}
			
			// Always a fresh dictionary, so with no write cache the read cache is empty rather
			// than null and queries return null.
			m_readCache		= new Dictionary<string, object>();
			
			//	Could probably base it straight off of the dictionary of sections, 
			//	but giving myself a little room to modify sections later on to include other 
			//	attributes, e.g. "section", "description", "expiry", "status".
			if ( m_writeCache != null )			{
				foreach ( string sectionCode in m_writeCache.Keys )				{
					m_readCache[sectionCode]	=	m_writeCache[sectionCode];
				}
			}
		
			needToSyncRead	= false;	// We no longer need to update our read cache
		}

		/** inputObject is presumed to be an Object as provided by the API.
		 * objectType will be a string to indicate the type any json will have serialized to. */
		private object convertToType ( object inputObject, string objectType ) {

			// For numeric, a string is parsed as a float with invariant culture, so "2.5" becomes
			// 2.5f; an unparsable string or a non-string is returned unchanged. Any other type,
			// including null, turns a non-string into its ToString text and keeps strings as they
			// are.
			object outputObj = inputObject ;

			switch ( objectType )
			{
			case "numeric" :

				// If the string represents a number, cast to a float
				if ( inputObject is string )					{
					try	{
						float valueAsFloat = float.Parse( inputObject as string, System.Globalization.CultureInfo.InvariantCulture ) ;
						outputObj = valueAsFloat ;
					} catch ( Exception ) {
						// no error handling for now
					}
				}
				break;
			default :
				if ( !( inputObject is string ) ) {
					// default behavior is to cast to a string if the input object isn't already a string
					return inputObject.ToString() ;
				}
				break;
			}

			return outputObj ;
		}


		/* Public Getter methods for GCS. */
		public object queryValue( string sectionCode, string propertyCode, bool enforceType = false, string language = null )		{
			
			// A null language falls back to the settings default; this is the key into each
			// property's values map.
			string lang = ( language != null ) ? language : m_settings.defaultLanguage ;
			
			// It's relatively rare that we'd start retrieving properties
			// after updating the write cache, but this call syncs the caches.
			if ( needToSyncRead && okToSwitchPath )		{
				SyncReadCache() ;
			}

			// if we can't get read access to the read cache, what do we do?
			// Currently, revert to baked defaults. Cache serves its purpose
			// if there is another GCS aware bundle already living on the device.
			// 
			if ( m_readCache != null 
			    && m_readCache.ContainsKey ( sectionCode ) )
			{
				object	section		= m_readCache[sectionCode] ;
				IDictionary<string, object> sectionMap	= section as IDictionary<string, object> ;
				// Scans every property group of the section and returns the first property with
				// this code that has a value in the language, in dictionary enumeration order.
				foreach ( string propertyGroupCode in sectionMap.Keys )				{
					object	propertyGroup	= sectionMap[propertyGroupCode] ;
					IDictionary<string, object> propertyGroupMap = propertyGroup as IDictionary<string, object> ;
					if ( propertyGroupMap != null )					{
						foreach ( string potentialPropertyCode in propertyGroupMap.Keys )						{
							if ( potentialPropertyCode == propertyCode )							{
								IDictionary<string, object> propertyMap	= propertyGroupMap[potentialPropertyCode] as IDictionary<string, object> ;
								// ConvertApiV1 always sets values, so data built by it has this
								// key.
								var ValuesMap		= propertyMap["values"] as IDictionary<string, object> ;
								if ( ValuesMap.ContainsKey ( lang ) )								{
									object value	= ValuesMap[lang] ;
									// Conversion applies only on request and only to non-null
									// values, and the property's type, if any, picks the
									// conversion.
									if ( enforceType && value != null ) {
										value		= convertToType ( value, ( propertyMap.ContainsKey ( "type" ) ? propertyMap ["type"] as string : null ) ) ;
									}
									
									// 'type' - check for things like decimal strings to cast...
									return value ;
								}
							}
						}
					}
				}
			}
			
			// Reached when the read cache is unsynced, or when the section, the property or its
			// value in the language is absent.
			return null ;
		}

		/// <summary>
		/// Finds the property group whose given property has propertyValue in the language, then
		/// returns that group flattened to property code and value in the language. Equality is by
		/// reference or by string text, so a boxed number passed in does not match a number from
		/// the JSON.
		/// </summary>
		public IDictionary<string, object> queryGroupByPropertyValue( string sectionCode, string propertyCode, object propertyValue, string language = null )		{
			
				string lang = ( language != null ) ? language : m_settings.defaultLanguage ;
				
				// It's relatively rare that we'd start retrieving properties
				// after updating the write cache, but this call syncs the caches.
				if ( needToSyncRead && okToSwitchPath )			{
					SyncReadCache() ;
				}
				
				if ( m_readCache != null 
				    && m_readCache.ContainsKey ( sectionCode ) )				{
					
					IDictionary<string, object> propertyGroup = null ;
					IDictionary<string, object> sectionMap = m_readCache[sectionCode] as IDictionary<string, object> ;
					foreach ( string propertyGroupCode in sectionMap.Keys )					{
						object potentialPropertyGroup = sectionMap[propertyGroupCode] ;
						IDictionary<string, object> propertyGroupMap = potentialPropertyGroup as IDictionary<string, object> ;
						
						if ( propertyGroupMap != null )						{
							foreach ( string potentialPropertyCode in propertyGroupMap.Keys )							{
								if ( potentialPropertyCode == propertyCode )								{
									IDictionary<string, object> propertyMap = propertyGroupMap[potentialPropertyCode] as IDictionary<string, object> ;
									var valuesMap			= propertyMap["values"] as IDictionary<string, object> ;
									if ( valuesMap.ContainsKey ( lang ) )									{
										if ( propertyValue == valuesMap[lang]
											|| ( propertyValue is string 
											    && valuesMap[lang] is string
											    && (propertyValue as string) == (valuesMap[lang] as string) ) )										{
											propertyGroup = propertyGroupMap ;
											// Leaves only the inner loop; the outer loop keeps
											// scanning, so a later matching group replaces an
											// earlier one.
											break;
										}
									}
								}
							}
						}
					}
					
					if ( propertyGroup != null ) {
						IDictionary<string, object> convertedPropertyGroup = new Dictionary<string, object>() ;

						foreach ( string potentialPropertyCode in propertyGroup.Keys ) {
							
							object potentialPropertyMap = propertyGroup[potentialPropertyCode] ;
							IDictionary<string, object> propertyMap = potentialPropertyMap as IDictionary<string, object> ;
							
							if ( propertyMap != null
								&& propertyMap.ContainsKey ( "values" ) )							{
								var valuesMap			= propertyMap["values"] as IDictionary<string, object> ;
								// Properties without a value in the language are left out of the
								// result.
								if ( valuesMap != null && valuesMap.ContainsKey ( lang ) )								{
									convertedPropertyGroup[potentialPropertyCode] = valuesMap[lang] ;
								}
							}
						}
						
						return convertedPropertyGroup ;
							
					}				
				}

			return null ;
		}


		/// <summary>
		/// Returns the whole section as group code mapped to property code and value in the
		/// language, without type conversion. Properties lacking that language are omitted, and
		/// groups that are not dictionaries are skipped.
		/// </summary>
		public IDictionary<string, object> querySection( string sectionCode, string language = null )		{
			
			string lang = ( language != null ) ? language : m_settings.defaultLanguage ;
			
			// It's relatively rare that we'd start retrieving properties
			// after updating the write cache, but this call syncs the caches.
			if ( needToSyncRead && okToSwitchPath )		{
				SyncReadCache() ;
			}
			
			if ( m_readCache != null 
			    && m_readCache.ContainsKey ( sectionCode ) )			{
				
				IDictionary<string, object> convertedSection = new Dictionary<string, object>() ;
							
				IDictionary<string, object> sectionMap = m_readCache[sectionCode] as IDictionary<string, object> ;
				foreach ( string propertyGroupCode in sectionMap.Keys )				{
					IDictionary<string, object> propertyGroupMap = sectionMap[propertyGroupCode] as IDictionary<string, object> ;
					
					if ( propertyGroupMap != null )					{

						IDictionary<string, object> convertedPropertyGroup = new Dictionary<string, object>() ;

						foreach ( string potentialPropertyCode in propertyGroupMap.Keys )						{
							IDictionary<string, object> propertyMap			= propertyGroupMap[potentialPropertyCode] as IDictionary<string, object> ;
							var ValuesMap			= propertyMap["values"] as IDictionary<string, object> ;
							if ( ValuesMap.ContainsKey ( lang ) )								{
								convertedPropertyGroup[potentialPropertyCode] = ValuesMap[lang] ;
							}
						}
						convertedSection[propertyGroupCode] = convertedPropertyGroup ;
					}
				}
				return convertedSection ;
			}
			return null ;
		}
	}

}
