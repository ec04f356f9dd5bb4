/*
 * Reads an iTunes-style XML plist from disk into an XmlDocument and turns it into Playlist and
 * Track objects. Each public parse method walks the elements under the root dict in document
 * order. Flags set by the "Tracks" and "Playlists" key texts decide which nodes go to a private
 * helper of the same name. ParsePlaylists reads the document already loaded and fills playlists
 * with ID-only tracks. Both ParseTracks overloads reload the file first, then either collect full
 * tracks into tracklist or replace the ID-only entries in a given playlist list, sharing the doc,
 * tracklist and backgroundWorker fields.
 */
using System;
using System.IO;
using NLog;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections;
using System.Web;
using System.Xml;
using System.Xml.Schema;
using System.Net;

namespace barracudalib
{
	public class ItdbParser
	{
		private static Logger log = LogManager.GetCurrentClassLogger();

		private String itdbPath;
		private IDictionary<String, Playlist> playlists;
		private IDictionary<Int32, Track> tracklist;
		private BackgroundWorker backgroundWorker;

		private XmlReader xmlReader;
		private XmlDocument doc;
		private XmlReaderSettings settings;

		public ItdbParser(String itdbPath)
		{
			this.itdbPath = itdbPath;

			tracklist = new Dictionary<Int32, Track>(5000);

			settings = new XmlReaderSettings();
			// The default DtdProcessing.Prohibit would throw on the plist DOCTYPE; parsing is
			// allowed here, while the null XmlResolver keeps an external DTD from being fetched.
			settings.DtdProcessing = DtdProcessing.Parse;
			settings.IgnoreComments = true;
			settings.IgnoreWhitespace = true;
			settings.ValidationEventHandler += new ValidationEventHandler(OnValidationError);
			settings.ValidationType = ValidationType.None;
			settings.XmlResolver = null;
			settings.ValidationFlags = XmlSchemaValidationFlags.None;
			// Closing the reader after each load closes the StreamReader and frees the file.
			settings.CloseInput = true;
			xmlReader = XmlReader.Create(new StreamReader(itdbPath), settings);

			doc = new XmlDocument();
			doc.Load(xmlReader);
			xmlReader.Close();
		}
		
		/// <summary>
		/// Errors are rethrown as XmlSchemaException so loading stops; warnings are ignored.
		/// </summary>
		private void OnValidationError(object sender, ValidationEventArgs e)
		{
			if (e.Severity == XmlSeverityType.Error) {
				throw new XmlSchemaException(e.Message, e.Exception);
			}
		}

		public IDictionary<String, Playlist> ParsePlaylists(BackgroundWorker backgroundWorker)
		{
			this.backgroundWorker = backgroundWorker;
			// A fresh list for each call, kept sorted by playlist name.
			playlists = new SortedList<String, Playlist>(50);

			bool isPlaylistsNode = false;
			try
			{
				// The XPath returns every element below the root dict in document order, so a key
				// is visited before its value and a container before its own children.
				XmlNodeList nodeList = doc.SelectNodes("/plist/dict//*");
				foreach (XmlNode node in nodeList)
				{
					
					// only always when we're in the Playlists-node
					if (node.InnerText == "Playlists") {
						isPlaylistsNode = true;
					}
					// The flag is never reset, so every node after the "Playlists" key, nested
					// ones included, reaches the helper, which acts only on array elements. The
					// Playlist Items arrays inside each playlist also arrive there, but their
					// dicts have no Name key, so those playlists are dropped at the name check.
					if (isPlaylistsNode) {
						ParsePlaylists(node);
					}
				}
			}
			catch (Exception ex)
			{
				throw ex;
			}

			return playlists;
		}
		
		public IDictionary<Int32, Track> ParseTracks(BackgroundWorker backgroundWorker)
		{
			this.backgroundWorker = backgroundWorker;
			tracklist = new Dictionary<Int32, Track>(5000);

			bool isTracklistNode = false;
			bool isPlaylistsNode = false;

			try
			{
				// The file is parsed again and doc is replaced, so this run sees the current file
				// contents, and a later ParsePlaylists reads this new document.
				xmlReader = XmlReader.Create(new StreamReader(itdbPath), settings);
	
				doc = new XmlDocument();
				doc.Load(xmlReader);
				xmlReader.Close();

				XmlNodeList nodeList = doc.SelectNodes("/plist/dict//*");
				foreach (XmlNode node in nodeList)
				{
					if (node.InnerText == "Tracks") {
						isTracklistNode = true;
					}
					if (node.InnerText == "Playlists") {
						isPlaylistsNode = true;
					}
					// Only nodes from the "Tracks" key up to, but not including, the "Playlists"
					// key are handled. The dict right after the "Tracks" key holds the key/dict
					// track pairs and yields the tracks; its descendants fall through the helper's
					// checks.
					if (isTracklistNode && !isPlaylistsNode) {
						ParseTracks(node);
					}
				}
			}
			catch (Exception ex)	
			{
				throw ex;
			}

			return tracklist;
		}
			
		public IList<Playlist> ParseTracks(IList<Playlist> playlists, BackgroundWorker backgroundWorker) {
			this.backgroundWorker = backgroundWorker;
			tracklist = new Dictionary<Int32, Track>(250);

			bool isTrackListNode = false;
			bool isPlaylistsNode = false;
   			  
			try
			{
				xmlReader = XmlReader.Create(new StreamReader(itdbPath), settings);
	
				doc = new XmlDocument();
				doc.Load(xmlReader);
				xmlReader.Close();
				
				XmlNodeList nodeList = doc.SelectNodes("/plist/dict//*");
				int i = 0;
				int nrOfNodes = nodeList.Count;
				int progress = 0;
				foreach (XmlNode node in nodeList)
				{
					if (node.InnerText == "Tracks") {
						isTrackListNode = true;
					}
					if (node.InnerText == "Playlists") {
						isPlaylistsNode = true;
					}
					if (isTrackListNode && !isPlaylistsNode) {
						i = 0;
						// fill the playlists with tracks
						for (i = 0; i < playlists.Count; i++) {
							playlists[i] = ParseTracks(node, playlists[i]);
						}
					}
					// Reports on every 50th node as a percentage of all nodes, e.g. node 250 of
					// 1000 reports 25.
					if ((++progress) % 50 == 0)
						backgroundWorker.ReportProgress(progress * 100 / nrOfNodes);
				}
			}
			catch (ArgumentException e)
			{
				throw e;
			}
			catch (Exception ex)	
			{
				throw ex;
			}

			return playlists;
		}

		/// <summary>
		/// Parses all tracks in the itdb file.
		/// </summary>
		private void ParseTracks(XmlNode trackListNode)
		{
			Track track = null;

			// A key followed by a dict is a track's ID label, or the "Tracks" key itself, and
			// carries no data here.
			if (trackListNode.Name == "key" && trackListNode.NextSibling != null && trackListNode.NextSibling.Name == "dict") {
				return;
			}
			// Matches a dict preceded by a key, such as the dict after the "Tracks" key, whose
			// children alternate between an ID key and a track dict.
			if (trackListNode.Name == "dict" && trackListNode.NextSibling != null && trackListNode.PreviousSibling.Name == "key")
			{
				int nodeCount = trackListNode.ChildNodes.Count;
				string strFileName = null;
				foreach (XmlNode valueNode in trackListNode.ChildNodes)
				{
					if (valueNode.Name == "key" && valueNode.NextSibling != null) {
						continue;
					}
	
					if (valueNode.Name == "dict" && valueNode.PreviousSibling.Name == "key")
					{
						track = new Track();
						foreach (XmlNode item in valueNode.ChildNodes)
						{
							// Each child's text is compared with known key names and the value is
							// read from the next sibling; unknown keys are skipped, and
							// Int32.Parse throws FormatException on non-numeric text.
							switch (item.InnerText)
							{
								case "Track ID" :
									track.Id = Int32.Parse(item.NextSibling.InnerText);
									break;
								case "Name" :
									track.Name = item.NextSibling.InnerText;
									break;
								case "Location" :
									strFileName = item.NextSibling.InnerText;
									// The location is stored URL-decoded, e.g. "%20" becomes a
									// space; the list-based overload keeps it as read.
									track.Location = HttpUtility.UrlDecode(strFileName);
									break;
								case "Artist" :
									track.Artist = item.NextSibling.InnerText;
									break;
								case "Track Number" :
									track.Number = Int32.Parse(item.NextSibling.InnerText);
									break;
								case "Album" :
									track.Album = item.NextSibling.InnerText;
									break;
							}
						}
						if (track.isComplete()) {
							// Incomplete tracks are dropped; Dictionary.Add throws
							// ArgumentException if two complete tracks share an Id.
							tracklist.Add(track.Id, track);
						}
					}
				}
			}
		}

		private Playlist ParseTracks(XmlNode trackListNode, Playlist playlist) {
			Track track = null;

			if (trackListNode.Name == "dict" && trackListNode.NextSibling != null && trackListNode.PreviousSibling.Name == "key")
			{
				int nodeCount = trackListNode.ChildNodes.Count;

				try {
					foreach (XmlNode valueNode in trackListNode.ChildNodes)
					{
						if (valueNode.Name == "key" && valueNode.NextSibling != null) {
							continue;
						}
						if (valueNode.Name == "dict" && valueNode.PreviousSibling.Name == "key")
						{
							track = new Track();
							foreach (XmlNode item in valueNode.ChildNodes)
							{
								switch (item.InnerText)
								{
									case "Track ID" :
										track.Id = Int32.Parse(item.NextSibling.InnerText);
										break;
									case "Name" :
										track.Name = item.NextSibling.InnerText;
										break;
									case "Location" :
										track.Location = item.NextSibling.InnerText;
										// The extension is cut from the last '.', dot included,
										// e.g. "song.m4a" gives ".m4a", and mapped to a TrackType.
										try {
											// A location without '.' makes Substring throw
											// ArgumentOutOfRangeException, an ArgumentException.
											string s = track.Location.Substring(track.Location.LastIndexOf("."));
											track.Tracktype = TrackType.Parse(s);
										} catch (ArgumentException ae) {
											log.ErrorException(ae.Message, ae);
											// Missing or unknown extensions are logged and treated as MP3.
											track.Tracktype = new TrackType(TrackType.MediaType.MP3);
										}
										break;
									case "Artist" :
										track.Artist = item.NextSibling.InnerText;
										break;
									case "Track Number" :
										track.Number = Int32.Parse(item.NextSibling.InnerText);
										break;
									case "Album" :
										track.Album = item.NextSibling.InnerText;
										break;
								}
							}
							// Assigns only where the playlist's indexer already gives a non-null
							// entry for this Id, so the ID-only placeholder is replaced by the
							// full track and tracks outside the playlist are not added.
							if (track.isComplete() && playlist[track.Id] != null) {
								playlist[track.Id] = track;
							}
						}
					}
				} catch (Exception ex) {
					throw ex;
				}
			}
			return playlist;
		}

		private void ParsePlaylists(XmlNode playListsNode)
		{
			Playlist playlist = null;
			new SortedList<string, Playlist>(50);
			
			// Only array nodes are processed; the caller's flag sends every other node here too.
			if (playListsNode.Name == "array")
			{
				int counter = 0;
				int cnt = playListsNode.ChildNodes.Count;
				foreach (XmlNode child in playListsNode.ChildNodes)
				{
					if (child.Name == "dict" && child.HasChildNodes)
					{
						playlist = new Playlist();
						foreach (XmlNode dataNode in child.ChildNodes)
						{
							if (dataNode.Name == "key" && dataNode.NextSibling != null)
							{
								switch (dataNode.InnerText)
								{
									case "Name" :
										playlist.Name = dataNode.NextSibling.InnerText;
										break;
									case "Playlist Items" :
										// The value of "Playlist Items" is an array of dicts
										// holding track IDs.
										playlist = ParsePlaylistTrackIDs(playlist, dataNode.NextSibling);
										break;
								}
							}
						}
						// assumption: the playlist 'Library' and 'Podcasts' don't contain tracks
						if (playlist.Name != null) {
							// check if the playlist already exists in the list, if so only fill the trackList
							if (!playlists.ContainsKey(playlist.Name)) {
								playlists.Add(playlist.Name, playlist);
							} else {
								// playlist already exists
								// fill it with idvals from new playlist
								foreach (int id in playlist.TrackIDs) {
									playlists[playlist.Name].AddTrack(playlist[id]);
								}
							}
							// update the progressbar
							if ((++counter)%5 == 0)
								backgroundWorker.ReportProgress(counter * 100 / cnt);
						}
					}
				}
			}
		}

		/// <summary>
		/// Add items (trackid's) of one playlist to the playlist in the playlists array
		/// </summary>
		private Playlist ParsePlaylistTrackIDs(Playlist playlist, XmlNode playlistData)
		{
			foreach (XmlNode dataNode in playlistData.ChildNodes)
			{
				// An entry counts only if it is a dict whose first child is a "Track ID" key
				// followed by a value; the track is built from that ID alone and is filled later
				// by ParseTracks.
				if (dataNode.Name == "dict" && dataNode.HasChildNodes && dataNode.FirstChild.Name == "key" && dataNode.FirstChild.NextSibling != null)
				{
					if (dataNode.FirstChild.InnerText == "Track ID") {
						playlist.AddTrack(new Track(Int32.Parse(dataNode.FirstChild.NextSibling.InnerText)));
					}
				}
			}
			return playlist;
		}
	}
}
