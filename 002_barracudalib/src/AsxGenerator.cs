using System;
using System.Xml;
using System.IO;

namespace barracudalib
{
    /// <summary>
    /// Generates ASX playlist file from given playlist
    /// </summary>
    public class AsxGenerator
    {
        private Playlist playlist;
        private String path;
        private String asxVersion = "3.0";

        /// <summary>
        /// Initialize a new AsxGenerator
        /// </summary>
        public AsxGenerator(Playlist playlist, String musicPathOnDevice)
        {
            this.playlist = playlist;
            this.path = musicPathOnDevice;
        }

        /// <summary>
        /// Returns the ASX file as String instance
        /// </summary>
        /// <returns>ASX playlist</returns>
        public override string ToString()
        {
            // Builds the ASX XML into an in-memory string so nothing is written to the device
            // here.
            TextWriter sw = new StringWriter();
            XmlTextWriter writer = new XmlTextWriter(sw);
            writer.Formatting = Formatting.Indented;
            
            // The root element gets no XML declaration because WriteStartDocument is never called.
            writer.WriteStartElement("Asx");
            writer.WriteAttributeString("Version",asxVersion);

            writer.WriteElementString("Title", playlist.Name);
            foreach (Track track in playlist.Tracks)
            {
                writer.WriteStartElement("Entry");
                writer.WriteElementString("Title", track.ToString());
                writer.WriteStartElement("Ref");
                // Each entry points to the track's location under the device music path passed to
                // the constructor.
                writer.WriteAttributeString("href", track.getDestination(path));
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
            
            // The writer's escaping stays, so titles or paths with &, < or > keep the XML well-formed.
            String s = sw.ToString();
            return s;
        }
    }
}
