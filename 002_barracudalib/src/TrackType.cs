using System;

namespace barracudalib
{
	/// <summary>
	/// A track's media type, from its file's extension. A struct, so a track whose type was never
	/// set is an MP3, the parser's own fallback.
	/// </summary>
	public struct TrackType
	{
		public enum MediaType
		{
			MP3,
			AAC,
			WAV
		}

		// Indexed by MediaType.
		private static readonly string[] EXTENSIONS = new string[] { ".mp3", ".m4a", ".wav" };

		private MediaType mediaType;

		public TrackType(MediaType mediaType)
		{
			this.mediaType = mediaType;
		}

		/// <summary>
		/// The extension with its dot, so Name + Extension is a file name.
		/// </summary>
		public string Extension
		{
			get { return EXTENSIONS[(int)mediaType]; }
		}

		/// <summary>
		/// Parses an extension with its dot, e.g. ".mp3", in any case.
		/// </summary>
		/// <exception cref="ArgumentException">if the extension is no known media type</exception>
		public static TrackType Parse(string extension)
		{
			int i = Array.IndexOf(EXTENSIONS, extension.ToLowerInvariant());
			if (i < 0)
			{
				throw new ArgumentException(string.Format("Unknown media type '{0}'.", extension));
			}
			return new TrackType((MediaType)i);
		}
	}
}
