using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using barracudalib;

namespace barracudalib
{
	/// <summary>
	/// Holds at most one track per id. Adding a track whose id is already present replaces the
	/// earlier track.
	/// </summary>
	public class Playlist : IEnumerable<Track> {

		private string name;
		IDictionary<int, Track> trackDict;

		public Playlist() 
		{
			
			trackDict = new Dictionary<int, Track>(100);
		}
		
		public Playlist(string name) : this() 
		{
			this.name = name;
			
		}

		public Playlist(string name, IDictionary<int, Track> trackDict) : this(name)
		{
			// Keeps the caller's dictionary itself rather than a copy, so changes through either
			// reference are shared. The empty dictionary built by this() is dropped.
			this.trackDict = trackDict;
		}


		/// <summary>
		/// gets the number of track in this playlist
		/// </summary>
		public int Count
		{
			get { return trackDict.Count; }
		}

		/// <summary>
		/// get/set the name of this playlist
		/// </summary>
		public string Name
		{
			get { return name;}
			set { name = value;}
		}

		public Track this[int id]
		{
			get 
			{
				// An unknown id yields null instead of throwing, so callers must check the result.
				Track track = null;
				if(trackDict.ContainsKey(id))
				{
					track = trackDict[id];
				}
				return track;
			}
			set
			{
				// Adds or replaces. The key here need not match value.Id, unlike AddTrack.
				trackDict[id] = value;
			}
		}

		/// <summary>
		/// gets a collection of IDs of all tracks in this playlist
		/// </summary>
		public ICollection<int> TrackIDs
		{
			// This is the dictionary's own key view, so it follows later additions and
			// replacements.
			get { return trackDict.Keys; }
		}

		/// <summary>
		/// gets a collection of all tracks in this playlist
		/// </summary>
		public ICollection<Track> Tracks
		{
			get { return trackDict.Values; }
		}

		public void AddTrack(Track track)
		{
			// The track must not be null, because its Id is read to form the key.
			trackDict[track.Id] = track;
		}

		public Track GetTrack(int id)
		{
			return this[id];
		}

		public Track[] GetTrackArray()
		{
			// Sized from the current count. Order follows the dictionary and is not guaranteed.
			Track[] tracks = new Track[trackDict.Values.Count];
			trackDict.Values.CopyTo(tracks,0);
			return tracks;
		}

		/// <summary>
		/// converts the playlist to a string representation.
		/// Mainly useful for debugging
		/// </summary>
		/// <returns>the playlist</returns>
		public override string ToString()
		{
			StringBuilder str = new StringBuilder(100);
			foreach(KeyValuePair<int, Track> kvp in trackDict)
			{
				str.Append("id=");
				str.Append(kvp.Key);
				str.Append(" : ");
				str.Append(kvp.Value);
				str.Append("\r\n");
			}
			return str.ToString();
		}

		#region IEnumerable<Track> Members

		public IEnumerator<Track> GetEnumerator()
		{
			foreach(Track track in this.Tracks)
			{
				yield return track;
			}
		}

		#endregion

		#region IEnumerable Members

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{

			return this.GetEnumerator();
		}

		#endregion

		/// <summary>
		/// Playlists compare by name only, and their tracks are ignored. Two unnamed playlists are
		/// equal.
		/// </summary>
		public override bool Equals(object obj)
		{
			Playlist pl = obj as Playlist;
			if(pl == null)
				return false;
			else
				return this.name == pl.Name;
			
		}

		public override int GetHashCode()
		{
			// Uses the same name as Equals, so equal playlists always hash alike, and a null name
			// gives 0.
			return this.name == null ? 0 : this.name.GetHashCode();
		}

	}
}
