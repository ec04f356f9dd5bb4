/*
 * Mirrors an iTunes library's playlists onto a phone. It parses the playlists, then their tracks,
 * and prints every destination. Through RAPIWrapper it then creates the music folder and copies
 * the playlist library file, followed by one ASX file per playlist, each built as text and sent
 * through a temporary file. Exit codes are 2 for bad arguments, 1 when the desktop connection or
 * the phone is missing, 3 when any playlist lacked track information, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using barracudalib;
using barracudalib.utils;

namespace sync
{
    /// <summary>
    /// Reads the playlists of an iTunes library file, prints each with its tracks' destinations,
    /// and writes each playlist's ASX file and the playlist library file into a folder on the phone.
    /// Usage: sync LIBRARY.xml DEVICE_MUSIC_PATH   (e.g. "\Storage Card\Music")
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: sync LIBRARY.xml DEVICE_MUSIC_PATH");
                return 2;
            }
            // Trailing backslashes are removed, so \Storage Card\Music\ and \Storage Card\Music
            // give the same device paths once a backslash and a file name are appended.
            string musicPath = args[1].TrimEnd('\\');
            BackgroundWorker worker = new BackgroundWorker();
            worker.WorkerReportsProgress = true;

            ItdbParser parser = new ItdbParser(args[0]);
            IList<Playlist> playlists = new List<Playlist>(parser.ParsePlaylists(worker).Values);
            parser.ParseTracks(playlists, worker);
            foreach (Playlist playlist in playlists)
            {
                Console.WriteLine(playlist.Name);
                foreach (Track track in playlist)
                {
                    Console.WriteLine("  " + track.getDestination(musicPath));
                }
            }

            RAPIWrapper rapi = RAPIWrapper.GetInstance();
            if (RAPIWrapper.DllNotFound)
            {
                Console.Error.WriteLine("The desktop connection to the phone is not installed.");
                return 1;
            }
            if (!rapi.DevicePresent)
            {
                Console.Error.WriteLine("The phone is not attached.");
                return 1;
            }
            rapi.Connect();
            rapi.CreateDeviceDirectory(musicPath);
            // Splits the folder into its parent and its name. In \Storage Card\Music the last
            // backslash is at 13, giving \Storage Card and Music. With no backslash, Max turns -1
            // into 0, so the parent is empty and the name is the whole path.
            int lastSeparator = musicPath.LastIndexOf('\\');
            PlaylistLibraryGenerator library = new PlaylistLibraryGenerator(playlists,
                musicPath.Substring(0, Math.Max(lastSeparator, 0)), musicPath.Substring(lastSeparator + 1));
            CopyToDevice(rapi, library.BuildLibrary(), musicPath + "\\" + Defaults.MUSICFONE_LIBRARY);
            int result = 0;
            // A playlist whose tracks lack information is reported and skipped, the others are
            // still written, and the exit code becomes 3.
            foreach (Playlist playlist in playlists)
            {
                try
                {
                    CopyToDevice(rapi, new AsxGenerator(playlist, musicPath).ToString(), musicPath + "\\" + playlist.Name + ".asx");
                }
                catch (MissingTrackInformationException e)
                {
                    Console.Error.WriteLine(playlist.Name + ": " + e.Message);
                    result = 3;
                }
            }
            rapi.Disconnect();
            return result;
        }

        private static void CopyToDevice(RAPIWrapper rapi, string content, string devicePath)
        {
            string localFile = Path.GetTempFileName();
            // UTF-16, as the library file's XML declaration says.
            File.WriteAllText(localFile, content, Encoding.Unicode);
            rapi.CopyFileToDevice(localFile, devicePath, true);
            File.Delete(localFile);
            Console.WriteLine("wrote " + devicePath);
        }
    }
}
