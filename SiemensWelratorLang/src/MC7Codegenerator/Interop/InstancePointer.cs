/*
 * Owns one nonzero native handle and releases it through NativeApi.ReleaseInstance at most once,
 * either from Dispose or from the finalizer. The implicit IntPtr conversion lets wrappers pass it
 * straight to native calls.
 */
using System;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	public class InstancePointer : IDisposable
	{
		private bool m_Disposed;

		public IntPtr UnmanagedPtr { get; }

		public InstancePointer(IntPtr unmanagedPointer)
		{
			if (unmanagedPointer == IntPtr.Zero)
			{
				throw new ArgumentNullException("unmanagedPointer");
			}

			UnmanagedPtr = unmanagedPointer;
		}

		public void Dispose()
		{
			Dispose(true);
			// After an explicit release the finalizer is not needed, so it is suppressed.
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			if (m_Disposed)
			{
				return;
			}

			if (UnmanagedPtr != IntPtr.Zero)
			{
				NativeApi.ReleaseInstance(UnmanagedPtr);
			}

			m_Disposed = true;
		}

		/// <summary>
		/// Converting a null instance throws NullReferenceException.
		/// </summary>
		public static implicit operator IntPtr(InstancePointer instance)
		{
			return instance.UnmanagedPtr;
		}

		~InstancePointer()
		{
			Dispose(false);
		}
	}
}
