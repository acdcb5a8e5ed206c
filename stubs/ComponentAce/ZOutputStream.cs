// Stand-in for the ComponentAce zlib library (outside zlib port, not served here): written from its callers in this tree;
// the work is handed on to System.IO.Compression.ZLibStream.
using System;
using System.IO;
using System.IO.Compression;

namespace ComponentAce.Compression.Libs.zlib
{
    /// <summary>
    /// A write-only stream in front of another stream. Made without a level it inflates: the zlib
    /// data written to it comes out decompressed into the inner stream. Made with a level it
    /// deflates: what is written goes compressed (zlib format) into the inner stream.
    /// </summary>
    public class ZOutputStream : Stream
    {
        private readonly Stream _out;
        private readonly bool _compress;
        private readonly MemoryStream _pending;
        private ZLibStream _deflater;
        private bool _finished;

        /// <summary>Inflating stream: zlib data written here is decompressed into <paramref name="out"/>.</summary>
        public ZOutputStream(Stream @out)
        {
            _out = @out ?? throw new ArgumentNullException(nameof(@out));
            _compress = false;
            _pending = new MemoryStream();
        }

        /// <summary>Deflating stream at the given zlib level (0 to 9, -1 for the default).</summary>
        public ZOutputStream(Stream @out, int level)
        {
            _out = @out ?? throw new ArgumentNullException(nameof(@out));
            _compress = true;
            CompressionLevel compressionLevel = level == 0 ? CompressionLevel.NoCompression
                : level > 0 && level <= 3 ? CompressionLevel.Fastest
                : level >= 8 ? CompressionLevel.SmallestSize
                : CompressionLevel.Optimal;
            _deflater = new ZLibStream(_out, compressionLevel, leaveOpen: true);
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

            if (_compress)
                _deflater.Write(buffer, offset, count);
            else
                _pending.Write(buffer, offset, count);
        }

        /// <summary>
        /// Ends the stream: everything written so far is flushed, (de)compressed, into the inner stream.
        /// </summary>
        public virtual void finish()
        {
            if (_finished)
                return;
            _finished = true;

            if (_compress)
            {
                _deflater.Dispose();
                _deflater = null;
            }
            else
            {
                _pending.Position = 0;
                using (var inflater = new ZLibStream(_pending, CompressionMode.Decompress, leaveOpen: true))
                {
                    inflater.CopyTo(_out);
                }
            }

            _out.Flush();
        }

        public override void Flush()
        {
            if (_compress && !_finished)
                _deflater.Flush();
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
