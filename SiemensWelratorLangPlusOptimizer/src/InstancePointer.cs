/*
 * Owns one native instance handle: it rejects a zero handle and releases the handle through
 * NativeApi.ReleaseInstance, either on Dispose or from the finalizer. It converts implicitly to
 * IntPtr, so wrappers can pass it straight to native calls.
 */
using System;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    public class InstancePointer : IDisposable
    {
        public IntPtr UnmanagedPtr { get; private set; }
        private bool m_disposed = false;

        public InstancePointer(IntPtr unmanagedPointer)
        {
            if (unmanagedPointer == IntPtr.Zero)
            {
                throw new ArgumentNullException(nameof(unmanagedPointer));
            }

            this.UnmanagedPtr = unmanagedPointer;
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeated Dispose calls release nothing further.
            if (m_disposed)
            {
                return;
            }

            if (this.UnmanagedPtr != IntPtr.Zero)
            {
                NativeApi.ReleaseInstance(this.UnmanagedPtr);
            }

            m_disposed = true;
        }

        public static implicit operator IntPtr(InstancePointer instance)
        {
            return instance.UnmanagedPtr;
        }

        ~InstancePointer()
        {
            this.Dispose(false);
        }
    }
}
