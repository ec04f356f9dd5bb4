using iTunesLib;

namespace barracudalib
{
	public class iTunesController
	{
		/// <summary>
		/// Creating the COM object starts or attaches to the iTunes application when this
		/// controller is constructed.
		/// </summary>
		private iTunesApp itunes = new iTunesAppClass();

		public iTunesController()
		{ }

		/// <summary> Clears the current iTunes library playlist
		/// </summary>
		public void RefreshITunesPlaylistLibrary()
		{
			if (itunes != null && itunes.LibraryPlaylist != null)
			{
				IITPlaylist playlist = itunes.LibraryPlaylist;
				playlist.Delete();
			}
		}
	}
}
