using System;
using System.IO;

namespace Telerik.Cms.Engine.Streaming
{
    /// <summary>
    /// UploadStream base class. This is a write-only stream it is pushable.
    /// All implementations must override the Write and WriteByte members.
    /// </summary>
    public abstract class UploadStream : Stream
    {
        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override int ReadByte()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override IAsyncResult BeginRead(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override int EndRead(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

    }
}
