/*
 * Feeds one instruction stream into a native sink. Each interface method forwards its arguments to
 * the matching native entry point on the sink handle. It then rethrows any error that the native
 * side recorded through the exception callback during that call. MC7PlusOptimizer later passes
 * this sink handle to the native optimizer as its input, and Dispose releases the native sink.
 */
using System;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    public class InstructionsSink : IMC7plusExchange2, IDisposable
    {
        /// <summary>
        /// Kept in a field so the delegate stays reachable for the sink's lifetime, because the
        /// native sink receives its function pointer at creation.
        /// </summary>
        private readonly NativeApi.ExceptionThrownCallback OnExceptionThrownCallback;

        public InstancePointer InstancePointer { get; }

        /// <summary>
        /// Each sink has its own exception sink, so its errors are kept apart from those of the
        /// optimizer.
        /// </summary>
        private UnmanagedExceptionSink ExceptionSink = new UnmanagedExceptionSink();

        public InstructionsSink()
        {
            this.OnExceptionThrownCallback = new NativeApi.ExceptionThrownCallback(ExceptionSink.ExceptionThrownCallback);
            // If creation returns a zero handle, InstancePointer throws ArgumentNullException.
            this.InstancePointer = new InstancePointer(NativeApi.InstructionsSink.CreateInstructionsSink(OnExceptionThrownCallback));
        }

        public void BeginInstruction(int uid, PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag, bool noIntFlag, bool negatedFlag)
        {
            NativeApi.InstructionsSink.InstructionsSinkBeginInstruction(this.InstancePointer,
                uid,
                plusOperator,
                condition,
                condFlag,
                enoFlag,
                stwFlag,
                writeFlag,
                noIntFlag,
                negatedFlag
            );
            // The native side only records the error through the callback, so this check after the
            // call turns it into a managed throw and clears it.
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddType(PlusType type)
        {
            NativeApi.InstructionsSink.InstructionsSinkAddType(this.InstancePointer,
                type
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddDirectNative(int uid, Scope scope, Location location, uint nr)
        {
            // The native entry point takes no uid, so uid is not passed on.
            NativeApi.InstructionsSink.InstructionsSinkAddDirectNative(this.InstancePointer,
                scope,
                location,
                nr
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddDirectArea(int uid, Area area, uint offset)
        {
            NativeApi.InstructionsSink.InstructionsSinkAddDirectArea(this.InstancePointer,
                area,
                offset
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddDirectDB(int uid, Area area, int dbNr, uint offset)
        {
            NativeApi.InstructionsSink.InstructionsSinkAddDirectDB(this.InstancePointer,
                area,
                dbNr,
                offset
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddImmediate(int uid, PlusType type, ulong constant)
        {
            NativeApi.InstructionsSink.InstructionsSinkAddImmediate(this.InstancePointer,
                type,
                constant
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public unsafe void AddImmediateLong(int uid, PlusType type, byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            // Pins the array so native code can read bytes.Length bytes at a fixed address; an
            // empty array passes a null pointer and length 0.
            fixed (byte* bytesPtr = bytes)
            {
                NativeApi.InstructionsSink.InstructionsSinkAddImmediateLong(this.InstancePointer,
                    type,
                    new IntPtr(bytesPtr),
                    (uint)bytes.Length
                );
            }
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, uint offset)
        {
            // This overload reports a pointer plus a constant byte offset; the other overload
            // reports a pointer plus a slot.
            NativeApi.InstructionsSink.InstructionsSinkAddIndirectConst(this.InstancePointer,
                uid,
                typeSafeFlag,
                grantedFlag,
                ptrScope,
                ptrNr,
                offset
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, Scope slotScope, Location slotLocation, uint slotNr)
        {
            NativeApi.InstructionsSink.InstructionsSinkAddIndirectSlot(this.InstancePointer,
                uid,
                typeSafeFlag,
                grantedFlag,
                ptrScope,
                ptrNr,
                slotScope,
                slotNr
            );
            ExceptionSink.ThrowIfNecessary();
        }

        public void Dispose()
        {
            // A second call releases nothing more, because InstancePointer guards its release.
            this.InstancePointer?.Dispose();
        }
    }
}
