using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	/// <summary>
	/// Write-only stream: each Write passes bytes through the native encoder, whose output goes
	/// byte by byte to the wrapped stream. Output is finalized only on Dispose.
	/// </summary>
	internal class CsiStreamImpl : CsiStream
	{
		private readonly Stream m_DataOutput;
		private readonly InstancePointer m_Tag;
		private readonly InstancePointer m_Encoder;
		private bool m_Finalized;
		// The tag's bytes, kept by Dispose before it releases the tag; set only once disposed.
		private byte[] m_Mac;

		public CsiStreamImpl(Stream dataOutput, InstancePointer publicId, InstancePointer targetId, int csiMode, byte[] mac)
		{
			if (dataOutput == null)
			{
				throw new ArgumentNullException("dataOutput");
			}

			if (publicId == null)
			{
				throw new ArgumentNullException("publicId");
			}

			if (targetId == null)
			{
				throw new ArgumentNullException("targetId");
			}

			if (!dataOutput.CanWrite)
			{
				throw new ArgumentException("Output stream instance should be open for writing", "dataOutput");
			}

			m_DataOutput = dataOutput;

			// Tag choice: no mac gives a random tag, mode 18 gives the default tag whatever mac
			// holds, otherwise mac must be exactly 16 bytes.
			if (mac == null)
			{
				m_Tag = new InstancePointer(NativeApi.Tag.CreateCsiRandomTagUm());
			}
			else if (csiMode == 18)
			{
				m_Tag = new InstancePointer(NativeApi.Tag.CreateCsiDefaultTagUm());
			}
			else
			{
				if (mac.Length != 16)
				{
					throw new ArgumentException("Unexpected count of bytes", "mac");
				}

				unsafe
				{
					fixed (byte* ptr = mac)
					{
						m_Tag = new InstancePointer(NativeApi.Tag.CreateCsiTagUm((IntPtr)ptr, (uint)mac.Length));
					}
				}
			}

			// The encoder is built after the tag, because it takes the tag instance.
			m_Encoder = new InstancePointer(NativeApi.CsiEncoder.CreateCsiEncoderUm(publicId, targetId, m_Tag));
			m_Finalized = false;
		}

		public override void Flush()
		{
			// Finalization is gated so that a caller's Flush, for example from a wrapping writer,
			// cannot end the native stream early; only Dispose sets the flag, and only its own call
			// finalizes, before the encoder is released.
			if (m_Finalized && m_Mac == null)
			{
				NativeApi.CsiEncoder.CsiEncoderUmFinalize(m_Encoder, WriteOutput);
			}
		}

		private void WriteOutput(byte value) => m_DataOutput.WriteByte(value);

		#region Stream Overrides

		public override bool CanRead { get { return false; } }
		public override bool CanSeek { get { return false; } }
		public override bool CanWrite { get { return true; } }
		public override long Length { get { throw new NotSupportedException(); } }
		public override long Position { get { throw new NotSupportedException(); } set { throw new NotSupportedException(); } }
		public override int Read(byte[] buffer, int offset, int count) { throw new NotSupportedException(); }
		public override long Seek(long offset, SeekOrigin origin) { throw new NotSupportedException(); }
		public override void SetLength(long value) { throw new NotSupportedException(); }
		public override void Write(byte[] buffer, int offset, int count)
		{
			// Null buffer, negative offset or non-positive count are ignored silently instead of
			// throwing.
			if (buffer == null)
			{
				return;
			}

			if (offset < 0)
			{
				return;
			}

			if (count <= 0)
			{
				return;
			}

			if ((buffer.Length - offset) < (count))
			{
				throw new ArgumentException("Offset and count exceed buffers length");
			}

			unsafe
			{
				fixed (byte* ptr = buffer)
				{
					NativeApi.CsiEncoder.CsiEncoderUmEncrypt(m_Encoder, (IntPtr)(ptr + offset), (uint)count, WriteOutput);
				}
			}
		}

		#endregion
		#region CsiStream Overrides

		/// <summary>
		/// Bytes of the tag chosen in the constructor; reading them before Dispose may not reflect
		/// data still to be finalized. After Dispose they are the bytes kept at release.
		/// </summary>
		public override byte[] GetMac()
		{
			if (m_Mac != null)
			{
				return (byte[])m_Mac.Clone();
			}

			using (var memory = new MemoryStream())
			{
				NativeApi.Tag.TagUmGetBytes(m_Tag, (byte value) => memory.WriteByte(value));
				return memory.ToArray();
			}
		}

		#endregion

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (!disposing || m_Mac != null)
			{
				return;
			}

			// Order matters: the flag must be set before Flush so finalization runs, the encoder
			// must finish while the tag is still alive, and the tag's bytes are kept before its release.
			m_Finalized = true;
			Flush();
			m_Mac = GetMac();
			m_Tag.Dispose();
			m_Encoder.Dispose();
		}
	}
}
