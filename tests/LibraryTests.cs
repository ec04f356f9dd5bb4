/*
 * Checks the library parser and the output generators against the sample Library.xml copied into
 * the test output's data folder. ItdbParser first reads the playlists, and then ParseTracks fills
 * those playlists with their tracks. FilledPlaylists does both steps in that order and feeds its
 * result to the ASX and library generators. The Track tests pin down destination paths, ToString
 * rules, equality by id and location decoding, all without touching the sample file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml;
using barracudalib;
using Xunit;

namespace barracuda.Tests
{
    public class LibraryTests
    {
        /// <summary>
        /// Resolved from BaseDirectory, so the path holds whatever the working directory is.
        /// </summary>
        internal static readonly string SampleLibrary = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "Library.xml");
        /// <summary>
        /// Expected paths use the platform separator, because getDestination joins its parts with
        /// it even when the root is written with backslashes.
        /// </summary>
        private static readonly char S = Path.DirectorySeparatorChar;

        private static BackgroundWorker Worker()
        {
            BackgroundWorker worker = new BackgroundWorker();
            // ReportProgress throws InvalidOperationException unless this is true, so any worker
            // handed to the parser needs it.
            worker.WorkerReportsProgress = true;
            return worker;
        }

        private static IList<Playlist> FilledPlaylists()
        {
            ItdbParser parser = new ItdbParser(SampleLibrary);
            // The dictionary's values are copied into a list to suit ParseTracks, which returns
            // the playlists with their tracks filled in.
            IList<Playlist> playlists = new List<Playlist>(parser.ParsePlaylists(Worker()).Values);
            return parser.ParseTracks(playlists, Worker());
        }

        [Fact]
        public void ParsePlaylistsMergesARepeatedNameIntoTheFirst()
        {
            IDictionary<string, Playlist> playlists = new ItdbParser(SampleLibrary).ParsePlaylists(Worker());

            // The sample repeats a playlist name, yet only two keys come back: the repeat is
            // merged into the first "Favourites".
            Assert.Equal(new[] { "Favourites", "Library" }, playlists.Keys);
            Assert.Equal(new[] { 101, 102, 104 }, playlists["Favourites"].TrackIDs.OrderBy(id => id));
            // The playlist indexer returns null for an id the playlist does not hold.
            Assert.Null(playlists["Favourites"][103]);
        }

        [Fact]
        public void ParseTracksSkipsIncompleteTracksAndDecodesLocations()
        {
            IDictionary<int, Track> tracks = new ItdbParser(SampleLibrary).ParseTracks(Worker());

            // Id 103 is missing from the result; the test expects it to be skipped as incomplete.
            Assert.Equal(new[] { 101, 102, 104 }, tracks.Keys.OrderBy(id => id));
            // The stored file URL comes back as a Windows path.
            Assert.Equal(@"C:\Music\The Band\First\12 Song Two.m4a", tracks[102].Location);
            Assert.Equal("Song Two", tracks[102].Name);
        }

        [Fact]
        public void ParseTracksFillsThePlaylistsWithTheirTracks()
        {
            Playlist favourites = FilledPlaylists().Single(p => p.Name == "Favourites");

            Track intro = favourites[101];
            // The full form of ToString is artist, number and name joined by " - ".
            Assert.Equal("The Band - 3 - Intro", intro.ToString());
            Assert.Equal("First", intro.Album);
            Assert.Equal(".m4a", favourites[102].Tracktype.Extension);
            // .ogg is no known media type: the parser falls back to MP3.
            Assert.Equal(".mp3", favourites[104].Tracktype.Extension);
            Assert.Equal(3, favourites.Count());
        }

        [Fact]
        public void DestinationHasArtistAndAlbumFoldersAndANumberedFileName()
        {
            Track full = new Track(1, "Intro", "The Band", "First", 3, new TrackType(TrackType.MediaType.MP3), "x");
            Track bare = new Track(2, "Loose", null, null, null, new TrackType(TrackType.MediaType.WAV), "x");
            Track twelve = new Track(3, "Song", null, "First", 12, new TrackType(TrackType.MediaType.AAC), "x");

            // The number is padded to two digits (3 gives "03") and put before " - " and the name.
            // Artist and album each add a folder only when set.
            Assert.Equal(@"\Music" + S + "The Band" + S + "First" + S + "03 - Intro.mp3", full.getDestination(@"\Music"));
            // With no artist, album or number, the file sits directly under the root as name plus
            // extension.
            Assert.Equal(@"\Music" + S + "Loose.wav", bare.getDestination(@"\Music"));
            // A number above 9 stays as is, no artist folder is added, and AAC maps to ".m4a".
            Assert.Equal(@"\Music" + S + "First" + S + "12 - Song.m4a", twelve.getDestination(@"\Music"));
            // A track whose type was never set is an MP3.
            Assert.Equal(@"\Music" + S + "Plain.mp3", new Track { Name = "Plain" }.getDestination(@"\Music"));
        }

        [Fact]
        public void TrackTypeParsesKnownExtensionsInAnyCase()
        {
            // Passing a new instance shows that TrackType equality compares values, and the
            // extension match ignores case.
            Assert.Equal(new TrackType(TrackType.MediaType.MP3), TrackType.Parse(".MP3"));
            Assert.Equal(".m4a", TrackType.Parse(".m4a").Extension);
            // Parse throws for an unknown extension, while the parser falls back to MP3.
            Assert.Throws<ArgumentException>(() => TrackType.Parse(".ogg"));
        }

        [Fact]
        public void TrackToStringUsesWhatIsKnownAndRefusesTooLittle()
        {
            Assert.Equal("The Band - Intro", new Track { Name = "Intro", Artist = "The Band" }.ToString());
            Assert.Equal("3 - Intro", new Track { Name = "Intro", Number = 3 }.ToString());
            Assert.Equal("Intro", new Track { Name = "Intro" }.ToString());
            // Without a name, artist and number still produce output, ending in a trailing " - ".
            Assert.Equal("The Band - 3 - ", new Track { Artist = "The Band", Number = 3 }.ToString());
            // An artist alone, or only an id, is too little and throws.
            Assert.Throws<MissingTrackInformationException>(() => new Track { Artist = "The Band" }.ToString());
            Assert.Throws<MissingTrackInformationException>(() => new Track(5).ToString());
        }

        [Fact]
        public void TracksWithTheSameIdAreEqual()
        {
            Track a = new Track(7, "a.mp3");
            Track b = new Track(7, "b.mp3");

            // Equality and the hash code depend on Id only, since the locations differ. That lets
            // the HashSet find b through a.
            Assert.True(a.Equals(b));
            Assert.True(a.Equals((object)b));
            Assert.Equal(a.GetHashCode(), b.GetHashCode());
            Assert.False(a.Equals(new Track(8, "a.mp3")));
            Assert.False(a.Equals((Track)null));
            Assert.False(a.Equals("a.mp3"));
            Assert.Contains(b, new HashSet<Track> { a });
        }

        [Fact]
        public void TrackLocationTurnsFileUrlsIntoPathsAndCompletenessNeedsIdNameAndLocation()
        {
            Track track = new Track { Id = 1, Name = "Intro", Location = "file://localhost/C:/My%20Music/a.mp3" };
            Assert.Equal(@"C:\My Music\a.mp3", track.Location);
            Assert.True(track.isComplete());

            // A location that is already a plain path is kept unchanged.
            track.Location = @"D:\other.mp3";
            Assert.Equal(@"D:\other.mp3", track.Location);
            // A blank location makes the track incomplete, and so does an Id of 0. A negative Id
            // is refused in the setter.
            track.Location = "  ";
            Assert.False(track.isComplete());
            Assert.False(new Track { Id = 0, Name = "Intro", Location = "a.mp3" }.isComplete());
            Assert.Throws<ArgumentException>(() => new Track { Id = -1 });
        }

        [Fact]
        public void AsxGeneratorListsEachTrackWithItsDestination()
        {
            Playlist favourites = FilledPlaylists().Single(p => p.Name == "Favourites");
            // The &, < and > in the name check escaping: LoadXml would fail otherwise, and
            // InnerText gives the raw name back.
            favourites.Name = "Rock & Roll <Live>";
            XmlDocument asx = new XmlDocument();
            asx.LoadXml(new AsxGenerator(favourites, @"\Storage Card\Music").ToString());

            Assert.Equal("Rock & Roll <Live>", asx.SelectSingleNode("/Asx/Title").InnerText);
            XmlNodeList entries = asx.SelectNodes("/Asx/Entry");
            Assert.Equal(3, entries.Count);
            // Each entry's Title is Track.ToString, and its Ref href is getDestination under the
            // same root passed to the generator.
            Assert.Contains(entries.Cast<XmlNode>(), e => e["Title"].InnerText == "The Band - 3 - Intro"
                && e["Ref"].GetAttribute("href") == favourites[101].getDestination(@"\Storage Card\Music"));
        }

        [Fact]
        public void PlaylistLibraryNamesEachPlaylistWithItsTracksOnTheDevice()
        {
            IList<Playlist> playlists = FilledPlaylists();
            XmlDocument library = new XmlDocument();
            // As the expected location shows, root and folder are joined by a backslash, and the
            // track's own parts follow with the platform separator.
            library.LoadXml(new PlaylistLibraryGenerator(playlists, @"\Storage Card", "Music").BuildLibrary());

            Assert.Equal(new[] { "Favourites", "Library" },
                library.SelectNodes("/musicfone/playlist").Cast<XmlElement>().Select(e => e.GetAttribute("name")));
            XmlElement intro = (XmlElement)library.SelectSingleNode("/musicfone/playlist[@name='Library']/track[@id='101']");
            Assert.Equal(@"\Storage Card\Music" + S + "The Band" + S + "First" + S + "03 - Intro.mp3", intro.GetAttribute("location"));
        }
    }
}
