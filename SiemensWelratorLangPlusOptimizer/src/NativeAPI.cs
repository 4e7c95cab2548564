/*
 * Declares the P/Invoke surface of the native optimizer library. It covers creating and releasing
 * instance handles, the instruction sink's input entry points, the optimizer's property and
 * optimize entry points, and the delegate types that native code calls back through. Handles
 * returned by the Create functions are plain IntPtr values that callers wrap in InstancePointer.
 * Every other entry point takes such a handle as its first argument. Errors are reported through
 * the exception callbacks that are registered when an instance is created.
 */
using System;
using System.Runtime.InteropServices;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    /// <summary>
    /// Declared here but not used by the interop calls below.
    /// </summary>
    internal delegate void GetByteCallback(byte value);

    internal static class NativeApi
    {
        /// <summary>
        /// Every DllImport here names this library, which the runtime loads when an entry point is
        /// first called.
        /// </summary>
        const string c_OptimizerLibraryName = "Siemens.Welrator.Lang.PlusOptimizer.native.dll";

        /// <summary>
        /// Releases a handle of either kind, sink or optimizer; InstancePointer calls it for both.
        /// </summary>
        [DllImport(c_OptimizerLibraryName, EntryPoint = "ReleaseInstance")]
        internal static extern void ReleaseInstance(IntPtr instance);

        /// <summary>
        /// Native code passes an ANSI C string, which is marshaled to a managed string.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void ExceptionThrownCallback(string exceptionMessage);
        
        /// <summary>
        /// dataPtr is opaque to managed code and is only handed back to getNextParam. Each
        /// getNextParam call yields one ANSI string pointer, and a null pointer once the parameters
        /// run out.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate void ExpectedExceptionThrownCallback(IntPtr dataPtr, string reason, GetNextParamFn getNextParam);
        
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        internal delegate IntPtr GetNextParamFn(IntPtr dataPtr);

        /// <summary>
        /// This nested class shares its name with the managed InstructionsSink wrapper, and inside
        /// NativeApi the simple name refers to this class.
        /// </summary>
        internal static class InstructionsSink
        {

            /// <summary>
            /// Returns the native sink handle, and the callback receives errors raised by later
            /// calls on that sink.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "CreateInstructionsSink")]
            internal static extern IntPtr CreateInstructionsSink(ExceptionThrownCallback exceptionThrownCallback);

            /// <summary>
            /// The uid and flags given here match those of BeginInstructionCallback on the output
            /// side.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkBeginInstruction")]
            internal static extern void InstructionsSinkBeginInstruction(IntPtr instance, 
                int uid,
                Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusOperator plusOperator,
                Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusCondition condition,
                bool condFlag,
                bool enoFlag,
                bool stwFlag,
                bool writeFlag,
                bool noIntFlag,
                bool negatedFlag);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddType")]
            internal static extern void InstructionsSinkAddType(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusType type);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddDirectNative")]
            internal static extern void InstructionsSinkAddDirectNative(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Scope scope, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Location location, uint slotNr);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddDirectArea")]
            internal static extern void InstructionsSinkAddDirectArea(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Area area, uint offset);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddDirectDB")]
            internal static extern void InstructionsSinkAddDirectDB(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Area area, int dbNr, uint offset);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddImmediate")]
            internal static extern void InstructionsSinkAddImmediate(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusType type, ulong constant);

            /// <summary>
            /// bytes must point to len readable bytes for the length of the call, and the managed
            /// wrapper pins an array to meet this.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddImmediateLong")]
            internal static extern void InstructionsSinkAddImmediateLong(IntPtr instance, Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusType type, IntPtr bytes, uint len);

            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddIndirectConst")]
            internal static extern void InstructionsSinkAddIndirectConst(IntPtr instance, 
                int uid, 
                bool typeSafeFlag,
                bool grantedFlag,
                Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Scope scope,
                uint ptrNr,
                uint offset);

            /// <summary>
            /// Unlike InstructionsSinkAddIndirectConst, this takes a slot scope and slot number but
            /// no location.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "InstructionsSinkAddIndirectSlot")]
            internal static extern void InstructionsSinkAddIndirectSlot(IntPtr instance,
                int uid,
                bool typeSafeFlag,
                bool grantedFlag,
                Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Scope ptrScope,
                uint ptrNr,
                Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.Scope slotScope,
                uint slotNr);
        }

        internal static class PlusOptimizer
        {
            /// <summary>
            /// The return is marshaled as a single byte, so native code reads a one-byte bool.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
            [return: MarshalAs(UnmanagedType.U1)]
            internal delegate bool IsOptimizationEnabledCallback(string optimizationName);
            
            // OPTIMIZER API WRAPPER

            [DllImport(c_OptimizerLibraryName, EntryPoint = "CreateMC7PlusOptimizer")]
            internal static extern IntPtr CreateMC7PlusOptimizer(ExceptionThrownCallback exceptionThrownCallback, ExpectedExceptionThrownCallback expectedExceptionThrownCallback);

            /// <summary>
            /// nameString and valueString must be null-terminated ASCII buffers, and
            /// MC7PlusOptimizer.SetProperty returns the bool result unchanged.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "MC7PlusOptimizerSetProperty")]
            internal static extern bool MC7PlusOptimizerSetProperty(IntPtr instance, IntPtr nameString, IntPtr valueString);

            /// <summary>
            /// MC7PlusOptimizer calls this only when both min and max are stored.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "MC7PlusOptimizerSetDynDbRangeProperties")]
            internal static extern void MC7PlusOptimizerSetDynDbRangeProperties(IntPtr instance, uint min, uint max);

            /// <summary>
            /// The managed side defaults each value to 10 when it is unset.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "MC7PlusOptimizerSetInstructionsProperties")]
            internal static extern void MC7PlusOptimizerSetInstructionsProperties(IntPtr instance, uint languageLevel, uint subset);

            /// <summary>
            /// Reads instructions from instructionsSink and writes the optimized result through the
            /// nine callbacks. MC7PlusOptimizer creates these delegates for each call and keeps no
            /// reference to them, so they stay valid only while this call runs.
            /// </summary>
            [DllImport(c_OptimizerLibraryName, EntryPoint = "MC7PlusOptimizerOptimize")]
            internal static extern void MC7PlusOptimizerOptimize(IntPtr instance, 
                                                   IntPtr instructionsSink,
                                                   IsOptimizationEnabledCallback isOptimizationEnabledCallback,
                                                   BeginInstructionCallback instrCallback,
                                                   AddTypeCallback typeCallback,
                                                   AddDirectNativeCallback nativeCallback,
                                                   AddDirectAreaCallback areaCallback,
                                                   AddDirectDbCallback dbCallback,
                                                   AddImmediateCallback immCallback,
                                                   AddImmediateLongCallback immLongCallback,
                                                   AddIndirectConstCallback indConstCallback,
                                                   AddIndirectSlotCallback indSlotCallback);

            // CALLBACK SIGNATURES

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void BeginInstructionCallback(int uid, 
                PlusOperator plusOperator, 
                PlusCondition condition,
                [MarshalAs(UnmanagedType.U1)]bool condFlag,
                [MarshalAs(UnmanagedType.U1)]bool enoFlag,
                [MarshalAs(UnmanagedType.U1)]bool stwFlag,
                [MarshalAs(UnmanagedType.U1)]bool writeFlag,
                [MarshalAs(UnmanagedType.U1)]bool noIntFlag,
                [MarshalAs(UnmanagedType.U1)]bool negatedFlag);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddTypeCallback(Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus.PlusType type);

            /// <summary>
            /// Carries no uid, so the managed forwarder supplies 0.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddDirectNativeCallback(Scope scope, Location location, uint slotNr);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddDirectAreaCallback(Area area, uint offset);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddDirectDbCallback(Area area, int dbNr, uint offset);

            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddImmediateCallback(PlusType type, ulong constant);

            /// <summary>
            /// The managed handler copies len bytes from bytes into a new array before forwarding,
            /// so it keeps no native pointer.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddImmediateLongCallback(PlusType type, IntPtr bytes, uint len);

            /// <summary>
            /// Its parameter list matches the constant-offset overload of
            /// IMC7plusExchange2.AddIndirect, so that method is bound directly as the delegate.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddIndirectConstCallback(int uid, 
                bool typeSafeFlag,
                bool grantedFlag,
                Scope scope,
                uint ptrNr,
                uint offset);

            /// <summary>
            /// Has no slot location, so the managed handler supplies Location.Register when
            /// forwarding.
            /// </summary>
            [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
            internal delegate void AddIndirectSlotCallback(int uid,
                bool typeSafeFlag,
                bool grantedFlag,
                Scope ptrScope,
                uint ptrNr,
                Scope slotScope,
                uint slotNr);
        }
    }
}
