using System;
using System.IO;

namespace Telerik.Cms.Engine.Streaming
{
    /// <summary>
    /// DownloadStream base class. This is a readable stream. All
    /// implementations must override the Read and ReadByte members.
    /// </summary>
    public abstract class DownloadStream : Stream
    {
        /// <summary>
        /// Always returns true.
        /// </summary>
        public override bool CanRead
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Always returns false.
        /// </summary>
        public override bool CanWrite
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override void Write(byte[] buffer, int offset, int count)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override void WriteByte(byte value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override IAsyncResult BeginWrite(byte[] buffer, int offset, int count, AsyncCallback callback, object state)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not Supported. Throws NotSupportedException.
        /// </summary>
        public override void EndWrite(IAsyncResult asyncResult)
        {
            throw new NotSupportedException();
        }

    }
}
