using System;
using System.IO;
using System.Runtime.InteropServices;

namespace Engine.FileSystem
{
	/// <summary>
	/// A read-only stream over a virtual file (a real file, or an archive file's content), which can
	/// also read into unmanaged memory.
	/// </summary>
	public class VirtualFileStream : Stream
	{
		Stream baseStream;
		byte[] buffer;

		public VirtualFileStream( Stream baseStream )
		{
			this.baseStream = baseStream;
		}

		public override bool CanRead { get { return baseStream.CanRead; } }
		public override bool CanSeek { get { return baseStream.CanSeek; } }
		public override bool CanWrite { get { return false; } }
		public override long Length { get { return baseStream.Length; } }

		public override long Position
		{
			get { return baseStream.Position; }
			set { baseStream.Position = value; }
		}

		public override void Flush()
		{
		}

		public override int Read( byte[] buffer, int offset, int count )
		{
			return baseStream.Read( buffer, offset, count );
		}

		public override long Seek( long offset, SeekOrigin origin )
		{
			return baseStream.Seek( offset, origin );
		}

		public override void SetLength( long value )
		{
			throw new NotSupportedException();
		}

		public override void Write( byte[] buffer, int offset, int count )
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// Reads up to count bytes to the memory at buffer; returns the number read, 0 at the end.
		/// </summary>
		public int ReadUnmanaged( IntPtr buffer, int count )
		{
			if( this.buffer == null )
				this.buffer = new byte[ 0x10000 ];
			int total = 0;
			while( total < count )
			{
				int read = baseStream.Read( this.buffer, 0, Math.Min( this.buffer.Length, count - total ) );
				if( read <= 0 )
					break;
				Marshal.Copy( this.buffer, 0, buffer + total, read );
				total += read;
			}
			return total;
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
				baseStream.Dispose();
			base.Dispose( disposing );
		}
	}
}
