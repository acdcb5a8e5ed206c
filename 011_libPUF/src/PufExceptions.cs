/*
 * Provides a FileStream that counts the bytes passing through it, which DataSet polls for
 * progress, and the exceptions raised when a PUF file cannot be read or is too old.
 */
using System;

namespace libPUF
{
    public class PositionStream : System.IO.FileStream
    {
        /// <summary>
        /// Position is replaced by this counter, which starts at 0. Setting it never seeks the
        /// underlying file.
        /// </summary>
        private long _position;
        public PositionStream(string path, System.IO.FileMode mode)
            : base(path, mode)
        {
        }
        public PositionStream(string path, System.IO.FileMode mode, System.IO.FileAccess access)
            : base(path, mode, access)
        {
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            // Adds the bytes actually read; for example, asking for 4096 bytes when only 100
            // remain adds 100.
            int i = base.Read(buffer, offset, count);
            this.Position = this.Position + i;
            return i;
        }
        public override void Write(byte[] buffer, int offset, int count)
        {
            // Adds the full count before the bytes are written.
            this.Position = this.Position + count;
            base.Write(buffer, offset, count);
        }
        public override long Position
        {
            get { return this._position; }
            set { this._position = value; }
        }
    }

    public class InvalidPufException : Exception
    {
        public InvalidPufException(string message) : base(message) { }
        public InvalidPufException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class OldPufException : InvalidPufException
    {
        private string _ver = "";
        public OldPufException(string message) : base(message) { }
        public OldPufException(string message, Exception innerException) : base(message, innerException) { }
        /// <summary>
        /// The version is an empty string unless this constructor supplies one.
        /// </summary>
        public OldPufException(string message, Exception innerException, string version) : base(message, innerException) { this._ver = version; }
        public string Version { get { return _ver; } }
    }
}
