using System;
using System.Text.RegularExpressions;

namespace barracudalib{
	/// <summary>
	/// This class is a generic representation of a track that can be stored on a device with multiple initilization, setter, and equality methods, as well as basic utility functions
	/// </summary>
	/// 
	//uses uri parsing methods
	public class Track{
		/// The track's id.  Although global constraints dictate the id must be valid (greater than 0) in order to be written to the phone's dictionary, its true id is kept deep in the protocol
		///   and is exposed to the api through the GetHashCode, and Equals/Equals(Object o) methods.  That means a valid id is only required for calculaitng the hash code or comparing two track
		///   objects with this class.
		private int id;
		private string name;
		private string artist;
		private string album;
		private int? number;
		private TrackType trackType;
		private string location;

		/// <summary>
		/// Default Constructor.  creates a track with ID -1, no name artist album or number, and no path
		/// </summary>
		/// 
		public Track(){
			// -1 is below what the Id setter accepts, so a default track stays incomplete until a
			// positive id is set.
			id=-1;
			name=null;
			artist=null;
			album=null;
			number=null;
			location=null;
		}

		/// <summary>
		/// creates a track with the specified id, and no name artist, album, number or path
		/// </summary>
		/// <param name="id">the track's id.  Although global constraints dictate the id must be valid (greater than 0) in order to be written to the phone's dictionary, its true id is kept deep in the protocol
		///   and is exposed to the api through the GetHashCode, and Equals/Equals(Object o) methods.  That means a valid id is only required for calculaitng the hash code or comparing two track
		///   objects with this class.</param>
		public Track(int id){
			// No range check here, so a negative id is accepted.
			this.id=id;
		}

		/// <summary>
		/// creates a track with the specified id and path, and no name artist album or number
		/// </summary>
		/// <param name="id">the track's id.  Although global constraints dictate the id must be valid (greater than 0) in order to be written to the phone's dictionary, its true id is kept deep in the protocol
		///   and is exposed to the api through the GetHashCode, and Equals/Equals(Object o) methods.  That means a valid id is only required for calculaitng the hash code or comparing two track
		///   objects with this class.</param>
		/// <param name="location">the path of the existing file on the device this <see cref=" barracudalib.Track"/> represents</param>
		/// 
		public Track(int id, string location){
			this.id=id;
			this.location=location;
		}

		/// <summary>
		/// creates a track with the specified id, name, artist, album, number, type, and path
		/// </summary>
		/// <param name="id">the track's id.  Although global constraints dictate the id must be valid (greater than 0) in order to be written to the phone's dictionary, its true id is kept deep in the protocol
		///   and is exposed to the api through the GetHashCode, and Equals/Equals(Object o) methods.  That means a valid id is only required for calculaitng the hash code or comparing two track
		///   objects with this class.</param>
		/// <param name="name">the track's name for display in jukebox software</param>
		/// <param name="artist">the track's artist for display in jukebox software</param>
		/// <param name="album">the track's album for display in jukebox software</param>
		/// <param name="number">the track's number in its album for display in jukebox software</param>
		/// <param name="trackType">the track's media type</param>
		/// <param name="location">the path of the existing file on the device this <see cref=" barracudalib.Track"/> represents</param>
		/// 
		public Track(int id, string name, string artist, string album, int? number, TrackType trackType, string location):this(id,location){
			this.name=name;
			this.artist=artist;
			this.album=album;
			this.number=number;
			this.trackType=trackType;
		}

		/// <value>
		///  gets or sets the track's id.  Although global constraints dictate the id must be valid (greater than 0) in order to be written to the phone's dictionary, its true id is kept deep in the protocol
		///   and is exposed to the api through the GetHashCode, and Equals/Equals(Object o) methods.  That means a valid id is only required for calculaitng the hash code or comparing two track
		///   objects with this class.
		/// </value>
		/// 
		public int Id{
			// Zero passes this check even though isComplete still counts it as incomplete. The
			// constructors write the field directly and skip this check, which is how the default
			// constructor's -1 gets in.
			set { if(value<0){ throw new System.ArgumentException("id must be positive"); } id = value; }
			get { return id; }
		}

		/// <value> gets or sets the track's name for display in jukebox software </value>
		/// 
		public string Name{
			set { name = value; }
			get { return name; }
		}

		/// <value> gets or sets the track's artist for display in jukebox software </value>
		/// 
		public string Artist{
			set { artist = value; }
			get { return artist; }
		}

		/// <value> gets or sets the track's album for display in jukebox software </value>
		/// 
		public string Album{
			set { album = value; }
			get { return album; }
		}

		/// <value> gets or sets the track's number in its album for display in jukebox software </value>
		/// 
		public int? Number{
			set { number = value; }
			get { return number; }
		}

		public TrackType Tracktype {
			set { trackType = value; }
			get { return trackType; }
		}

		/// <value> gets or sets the track's location </value>
		/// 
		public string Location{
			set{
				Regex uripattern=new Regex(@"file\:\/\/localhost\/(.*)");
				Match match=uripattern.Match(value);
				if(match.Success){
					location=match.Groups[1].ToString();
					location=location.Replace('/', '\\');
					location=location.Replace("%20"," ");
				}else{
					location=value;
				}
			}
			get { return location; }
		}

		/// <value> returns false if any of the following values are not set to areasonable value, if the id is 0 or negative, the name is null, the path is null or a string of whitespace
		///  returns true otherwise
		/// </value>
		/// 
		public bool isComplete() {
			return id>0 && name!=null && location!=null && location.Trim().Length>0;
		}

		/// <summary>
		/// Builds the device path as prefix, then artist, then album folders, then the file name.
		/// </summary>
		public string getDestination(string pathprefix){
			PathBuilder builder = new PathBuilder(pathprefix);
			string filename=null;
			// A null artist or album adds no folder level, so the file sits that much closer to
			// the prefix.
			if(Artist!=null)
				builder.appendPath(Artist);
			if(Album!=null)
				builder.appendPath(Album);
			if(Number!=null){
				// Pads one-digit numbers so files sort in album order. For example, number 3, name
				// "Intro" and an extension of ".mp3" give "03 - Intro.mp3", while 12 gives "12 -
				// Intro.mp3". A null Name concatenates as an empty string.
				filename=(Number<10?"0":"")+Number+" - "+Name+this.trackType.Extension;
			}else{
				filename=Name+this.trackType.Extension;
			}
			builder.appendFileName(filename);
			return builder.ToString();
		}
		/// <summary>
		/// returns a string representation of the track, which is either artist - number - name, artist - name, number - name, or name depending on available information
		/// </summary>
		/// <returns>
		/// a string representration of the track
		/// </returns>
		/// <exception cref="MissingTrackInformationException">if there is not enough information to name the track</exception>
		/// 
		public override string ToString(){
			string output=null;
			if(name!=null){
				if(artist!=null){
					if(number!=null){
						output=String.Format("{0} - {1} - {2}",artist,number,name);
					}else{
						output=String.Format ("{0} - {1}", artist, name);
					}
				}else if(number!=null){
					output=String.Format ("{0} - {1}", number, name);
				}else{
					output=String.Format ("{0}", name);
				}
			}else if(artist!=null){
				if(number!=null){
					// Name is null on this branch, so String.Format renders it as empty and the
					// result ends in "artist - number - ".
					output=String.Format("{0} - {1} - {2}",artist,number,name);
				}else{
					throw new MissingTrackInformationException(String.Format("Not enough information to Sync the track \"{0}\"",location));
				}
			}else{
				throw new MissingTrackInformationException(String.Format("Not enough information to Sync the track \"{0}\"",location));
			}
			return output;
		}

		/// <summary>
		/// returns true if parameter is logically equal to this class.  
		/// currently defined logical equality only compares ids, but makes sure the parameter is of the type Track
		/// </summary>
		/// <param name="obj"></param>
		/// <returns> returns true if the parameter is the same type as this class and has the same id, false otherwise </returns>
		public override bool Equals(object obj){
			if(!(obj is Track)){
				return false;
			}
			return id==((Track)obj).Id;
		}

		public bool Equals(Track track){
			return (object)track!=null&&id==track.Id;
		}

		/// <summary>
		/// returns the logical hash code for this class, which is the track's id, so equal tracks hash alike
		/// </summary>
		public override int GetHashCode(){
			return id;
		}
	}
}
