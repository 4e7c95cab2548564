/*
 * Stores one pending exception from native callbacks and throws it at the next ThrowIfNecessary; a
 * later callback before that check replaces the earlier exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    internal class UnmanagedExceptionSink
    {
        System.Exception m_Exception;

        public void ExceptionThrownCallback(string exceptionMessage)
        {
            m_Exception = new Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus.MC7plusException(exceptionMessage);
        }

        public void ThrowIfNecessary()
        {
            if (m_Exception != null)
            {
                var exception = m_Exception;
                // Cleared before throwing, so a later check does not throw the same error again.
                m_Exception = null;
                throw exception;
            }
        }

        public void ExpectedExceptionThrownCallback(IntPtr dataPtr, string reason, NativeApi.GetNextParamFn getNextParam)
        {
            string paramValue = null;
            List<string> parameters = new List<string>();
            // Collects strings until getNextParam returns a null pointer; for example, two strings
            // and then null give a two-element array.
            while((paramValue = Marshal.PtrToStringAnsi(getNextParam(dataPtr))) != null)
            {
                parameters.Add(paramValue);
            }
            this.m_Exception = new ExpectedErrorException(ExpectedErrorException.Kind.SLICE, reason, parameters.ToArray());
        }
    }
}
