/*
 * Exception for a track built without enough information. It offers a parameterless constructor
 * and a message constructor. Its Message and StackTrace overrides return the base values
 * unchanged, so they behave exactly like those of Exception.
 */
using System;

namespace barracudalib
{
    /// <summary>
    /// Thrown in Track constructor, if insufficient track information is given.
    /// </summary>
    public class MissingTrackInformationException : Exception
    {
        public MissingTrackInformationException()
            : base()
        {
        }

        public MissingTrackInformationException(String message)
            : base(message)
        {
        }

        public override string Message
        {
            get
            {
                return base.Message;
            }
        }

        public override string StackTrace
        {
            get
            {
                return base.StackTrace;
            }
        }
    }
}
