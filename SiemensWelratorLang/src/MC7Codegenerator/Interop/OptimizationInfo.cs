/*
 * Wraps a native optimization-info object behind IOptimizationInfo and forwards its calls to the
 * NativeApi.OptimizationInfo entry points. The outer class holds the root handle in an
 * InstancePointer and disposes it in Dispose. Each Get method asks the native side for a
 * sub-object handle and wraps it in a fresh private exchanger. The exchangers forward every call
 * unchanged with their own handle and keep no other state. Write streams the native result into a
 * Stream one byte at a time.
 */
#region Siemens.Welrator.Lang.MC7Codegenerator.Interop.OptimizationInfo

using System;
using System.IO;
using System.Diagnostics.CodeAnalysis;

// Interface information from other assemblies used by this module:
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
    /// <summary>
    /// Interface to control optimization glue
    /// </summary>
    internal class OptimizationInfo : IOptimizationInfo
    {
        /// <summary>
        /// This is the root handle, and every sub-object handle this class hands out is fetched
        /// through it. It is passed straight to IntPtr parameters, which relies on InstancePointer
        /// converting implicitly to IntPtr.
        /// </summary>
        private InstancePointer m_UnmanagedPtr;

        /// <summary>
        /// Constructor of OptimizationInfo
        /// </summary>
        /// <param name="unmanagedPtr">Pointer to the unmanaged implementation of OptimizationInfo</param>
        public OptimizationInfo(InstancePointer unmanagedPtr)
        {
            // A null pointer is rejected here, so the later methods can use m_UnmanagedPtr without
            // checking it.
            m_UnmanagedPtr = unmanagedPtr ?? throw new ArgumentException("unmanagedPtr must not be null", nameof(unmanagedPtr));
        }

        /// <summary>
        /// Cleans up the unmanaged resources
        /// </summary>
        public void Dispose()
        {
            // Only the root wrapper is disposed. Exchangers returned earlier hold their own
            // InstancePointer objects, and this method does not touch them.
            m_UnmanagedPtr.Dispose();
        }

        /// <summary>
        /// Returns the LifeTimes exchanger instance
        /// </summary>
        public LifeTimes.IExchanger GetLifeTimes()
        {
            // Nothing is cached. Each call fetches the handle from native code again and builds a
            // new wrapper, so two calls give two distinct exchanger objects.
            return new LifeTimesExchanger(new InstancePointer(NativeApi.OptimizationInfo.OptimizationInfoUmGetLifeTimes(m_UnmanagedPtr)));
        }

        /// <summary>
        /// Returns the IndependentFragments exchanger instance
        /// </summary>
        public IndependentFragments.IExchanger GetIndependentFragments()
        {
            return new IndependentFragmentsExchanger(new InstancePointer(NativeApi.OptimizationInfo.OptimizationInfoUmGetIndependentFragments(m_UnmanagedPtr)));
        }

        /// <summary>
        /// Returns the single attributes exchanger instance
        /// </summary>
        public SingleAttributes.IExchanger GetSingleAttributes()
        {
            return new SingleAttributesExchanger(new InstancePointer(NativeApi.OptimizationInfo.OptimizationInfoUmGetSingleAttributes(m_UnmanagedPtr)));
        }

        /// <summary>
        /// Returns the ArrayLength exchanger instance
        /// </summary>
        public ArrayLength.IExchanger GetArrayLength()
        {
            return new ArrayLengthExchanger(new InstancePointer(NativeApi.OptimizationInfo.OptimizationInfoUmGetArrayLength(m_UnmanagedPtr)));
        }

        /// <summary>
        /// Writes optimization information to the given stream
        /// </summary>
        /// <param name="output">The output stream to write the optimization information to</param>
        public void Write(Stream output)
        {
            // output.WriteByte is bound into a GetByteCallback delegate that lives only for this
            // call, and each byte is appended to the stream as the native side delivers it. A null
            // output fails while the delegate is being bound, before any native code runs.
            NativeApi.OptimizationInfo.OptimizationInfoUmWrite(m_UnmanagedPtr, output.WriteByte);
        }

        /// <summary>
        /// This exchanger forwards each interface call unchanged, adding only its sub-object
        /// handle.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="This class is in effect instantiated from native code")]
        [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification="Type references are required for this file")]
        private sealed class LifeTimesExchanger : LifeTimes.IExchanger
        {
            /// <summary>
            /// The handle is set once in the constructor, and this class never disposes it.
            /// </summary>
            private readonly InstancePointer m_Instance;

            public LifeTimesExchanger(InstancePointer instance)
            {
                m_Instance = instance;
            }

            public void Slot(LifeTimes.Kind kind, LifeTimes.Location location, uint slotNumber)
            {
                NativeApi.OptimizationInfo.LifeTimesExchanger.LifeTimesExchangerUmSlot(m_Instance, kind, location, slotNumber);
            }

            /// <summary>
            /// The two code addresses are passed through without checks, so nothing here enforces
            /// that firstCodeAddress comes before lastCodeAddress.
            /// </summary>
            public void AddressRange(LifeTimes.Kind kind, LifeTimes.Location location, uint slotNumber, uint firstCodeAddress, uint lastCodeAddress)
            {
                NativeApi.OptimizationInfo.LifeTimesExchanger.LifeTimesExchangerUmAddressRange(m_Instance, kind, location, slotNumber, firstCodeAddress, lastCodeAddress);
            }
        }

        /// <summary>
        /// This class does not match or count BeginParallel/EndParallel or
        /// BeginSequence/EndSequence calls; each one goes straight to native code in the order it
        /// is made.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="This class is in effect instantiated from native code")]
        private sealed class IndependentFragmentsExchanger : IndependentFragments.IExchanger
        {
            private readonly InstancePointer m_Instance;

            public IndependentFragmentsExchanger(InstancePointer instance)
            {
                m_Instance = instance;
            }

            public void BeginParallel(uint count)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmBeginParallel(m_Instance, count);
            }

            public void BeginSequence(uint count, uint firstCodeAddress, uint lastCodeAddress)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmBeginSequence(m_Instance, count, firstCodeAddress, lastCodeAddress);
            }

            public void EndParallel()
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmEndParallel(m_Instance);
            }

            public void EndSequence()
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmEndSequence(m_Instance);
            }

            public void Group(uint firstCodeAddress, uint lastCodeAddress)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmGroup(m_Instance, firstCodeAddress, lastCodeAddress);
            }

            public void LongJump(uint codeAddress)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmLongJump(m_Instance, codeAddress);
            }

            /// <summary>
            /// The two flags are forwarded exactly as given, each one marshalled as a 4-byte BOOL.
            /// </summary>
            public void TISHint(uint codeAddress, bool t, bool r)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmTISHint(m_Instance, codeAddress, t, r);
            }

            public void TISSequence(uint firstCodeAddress, uint lastCodeAddress)
            {
                NativeApi.OptimizationInfo.IndependentFragmentsExchanger.IndependentFragmentsExchangerUmTISSequence(m_Instance, firstCodeAddress, lastCodeAddress);
            }
        }

        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification="This class is in effect instantiated from native code")]
        private sealed class SingleAttributesExchanger : SingleAttributes.IExchanger
        {
            private readonly InstancePointer m_Instance;

            public SingleAttributesExchanger(InstancePointer instance)
            {
                m_Instance = instance;
            }

            public void AddBooleanAttribute(uint id)
            {
                NativeApi.OptimizationInfo.SingleAttributesExchanger.SingleAttributesExchangerUmAddBooleanAttribute(m_Instance, id);
            }

            public void AddIntAttribute(uint id, int value)
            {
                NativeApi.OptimizationInfo.SingleAttributesExchanger.SingleAttributesExchangerUmAddIntAttribute(m_Instance, id, value);
            }

            /// <summary>
            /// The length comes from the array itself, so a 4-byte array sends len 4 and an empty
            /// array sends len 0. A null byteArray throws at .Length before native code runs.
            /// </summary>
            public void AddByteArrayAttribute(uint id, byte[] byteArray)
            {
                NativeApi.OptimizationInfo.SingleAttributesExchanger.SingleAttributesExchangerUmAddByteArrayAttribute(m_Instance, id, byteArray, (uint)byteArray.Length);
            }
        }

        /// <summary>
        /// sac and arrayElementCount are forwarded as given. Because arrayElementCount is signed, a
        /// negative count is not rejected at this layer.
        /// </summary>
        [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "This class is in effect instantiated from native code")]
        private sealed class ArrayLengthExchanger : ArrayLength.IExchanger
        {
            private readonly InstancePointer m_Instance;

            public ArrayLengthExchanger(InstancePointer instance)
            {
                m_Instance = instance;
            }

            public void AddArrayElementCount(uint sac, int arrayElementCount)
            {
                NativeApi.OptimizationInfo.ArrayLengthExchanger.ArrayLengthExchangerUmAddArrayElementCount(m_Instance, sac, arrayElementCount);
            }
        }
    }
}
#endregion Siemens.Welrator.Lang.MC7Codegenerator.Interop.OptimizationInfo
