// Stand-in for the ComponentAce zlib library (outside zlib port, not served here): written from its callers in this tree;
// the work is handed on to System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    /// <summary>
    /// A write-only inflating stream in front of another stream: the zlib data written to it comes
    /// out decompressed into the inner stream when it is finished (or disposed).
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly MemoryStream _pending = new MemoryStream();
        private bool _finished;

        public ZOutputStream(Stream @out)
        {
            _out = @out ?? throw new ArgumentNullException(nameof(@out));
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !_finished;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }

        public override void Write(byte[] buffer, int offset, int count)
        {
            if (_finished)
                throw new ObjectDisposedException(nameof(ZOutputStream));

            _pending.Write(buffer, offset, count);
        }

        /// <summary>
        /// Ends the stream: everything written so far is inflated into the inner stream.
        /// </summary>
        public virtual void finish()
        {
            if (_finished)
                return;
            _finished = true;

            _pending.Position = 0;
            using (var inflater = new ZLibStream(_pending, CompressionMode.Decompress, leaveOpen: true))
            {
                inflater.CopyTo(_out);
            }

            _out.Flush();
        }

        public override void Flush()
        {
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                finish();
            base.Dispose(disposing);
        }

        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();
    }
}
