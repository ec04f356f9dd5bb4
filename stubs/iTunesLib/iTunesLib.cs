// Plain stand-in for iTunes' COM interface (iTunesLib): iTunes is a host program that these
// machines lack. It holds only what iTunesController uses. Creating an iTunesAppClass attaches
// to the one iTunes running in this process; its library playlist is there until Delete
// removes it, and LibraryPlaylist is null from then on.
namespace iTunesLib
{
    public interface IITPlaylist
    {
        void Delete();
    }

    public interface iTunesApp
    {
        IITPlaylist LibraryPlaylist { get; }
    }

    public class iTunesAppClass : iTunesApp
    {
        private static IITPlaylist libraryPlaylist = new LibraryPlaylistStandIn();

        public IITPlaylist LibraryPlaylist
        {
            get { return libraryPlaylist; }
        }

        private class LibraryPlaylistStandIn : IITPlaylist
        {
            public void Delete()
            {
                libraryPlaylist = null;
            }
        }
    }
}
