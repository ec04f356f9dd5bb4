/*
 * Builds, as a string, an XML document listing the playlists and tracks to keep in sync. It has
 * one musicfone root, a playlist element per playlist carrying its name, and a track element per
 * track carrying the track's Id and its location on the device. The constructor only stores its
 * inputs. BuildLibrary does all the work with a fresh writer on each call, so it can be called
 * repeatedly.
 */
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using barracudalib.utils;
using System.Web;

namespace barracudalib
{
    /// <summary>
    /// Class to generate the playlist library file for library mode.
    /// </summary>
    public class PlaylistLibraryGenerator
    {
        private IList<Playlist> playlists;
        private String storagePath;
        private String musicPath;

        /// <summary>
        /// Initialize new PlaylistLibraryGenerator
        /// Parameters see TransferAgent
        /// </summary>
        public PlaylistLibraryGenerator(IList<Playlist> playlists, String storagePath, String musicPath)
        {
            this.playlists = playlists;
            this.storagePath = storagePath;
            this.musicPath = musicPath;
        }

        /// <summary>
        /// Build the libarary file
        /// </summary>
        public String BuildLibrary()
        {
            TextWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;

            writer.WriteStartDocument(); 
            writer.WriteComment("Please do not modify or delete this file. It is necessary for " + StringTool.CapitalizeWords("musicfone") + " to check, which playlists to synchronize.");

            writer.WriteStartElement("musicfone");
            foreach (Playlist playlist in playlists)
            {
                writer.WriteStartElement("playlist");
                writer.WriteAttributeString("name", playlist.Name);
                foreach (Track track in playlist.Tracks)
                {
                    writer.WriteStartElement("track");
                    writer.WriteAttributeString("id", track.Id.ToString());
                    // The base for each location is the storage path and the music path joined
                    // with a backslash; for example, storage "\Storage Card" and music "Music"
                    // give "\Storage Card\Music", which getDestination receives.
                    writer.WriteAttributeString("location", track.getDestination(storagePath + "\\" + musicPath));
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }            
            writer.WriteEndElement();
            writer.WriteEndDocument();
            
            // Flushing pushes any output still buffered in the XML writer into the StringWriter
            // before its text is read.
            writer.Flush();


            return sw.ToString();
        }
    }
}
