/*
 * Declares the entry points of the native code generator library, grouped into nested static
 * classes by the kind of native object they act on. Create functions return an opaque IntPtr
 * handle, and the other functions take that handle first and act on the native object behind it.
 * ReleaseInstance is the one release entry point. Byte output is never returned as a buffer: the
 * caller passes a GetByteCallback, and the native side calls it once for each byte. The classes
 * keep no managed state of their own, since all state lives behind the handles, and LocationUm
 * supplies the location codes passed to BinWriterUmAddDirectNative.
 */
using System;
using System.Runtime.InteropServices;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus; // For the dll interchangers
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus; // For CodeGenPlus.exe

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
    /// <summary>
    /// Native Api Implementation to access the native code generator library
    /// </summary>
    /// <remarks>
    /// Note: Parameterless methods are intended as constructor methods.
    /// </remarks>
    internal static class NativeApi
    {
        /// <summary>
        /// Every declaration binds to this single library file, which the runtime loads on the
        /// first call. If the file cannot be found, that call throws DllNotFoundException, and a
        /// missing export throws EntryPointNotFoundException.
        /// </summary>
        private const String c_CodeGeneratorDll = "Siemens.Welrator.Lang.MC7Codegenerator.native.dll";
        /// <summary>
        /// CharSet.None behaves like CharSet.Ansi. No declaration here passes strings or chars, so
        /// this setting changes no argument marshalling.
        /// </summary>
        private const CharSet c_CharSet = CharSet.None;
        /// <summary>
        /// With SetLastError off, the marshaller does not capture the OS error after these calls,
        /// so Marshal.GetLastWin32Error tells a caller nothing about them.
        /// </summary>
        private const bool c_SetLastError = false;

        /// <summary>
        /// This sits outside the nested classes and takes only an opaque handle, so it is not tied
        /// to any one kind of native object.
        /// </summary>
        [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
        internal static extern void ReleaseInstance(IntPtr instance);

        /// <summary>
        /// The writer is created with its operator, condition and flags, then receives its operand
        /// types and operands through the Add calls, and finally hands out its bytes through
        /// BinWriterUmGetBytes.
        /// </summary>
        internal static class BinWriter
        {
            /// <summary>
            /// Each of the seven bool flags is marshalled by default as a 4-byte Win32 BOOL, so the
            /// native signature has to use that width in exactly this order. The final handle is
            /// passed through untouched.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateBinWriterUm(PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag, bool noIntFlag, bool negatedFlag, IntPtr immLongTableUm);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddType(IntPtr instance, PlusType type);

            /// <summary>
            /// LocationUm is passed as its underlying integer value. Reordering or inserting
            /// members of that enum changes the numbers native code receives, for example Slot16 is
            /// currently 2.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddDirectNative(IntPtr instance, Scope scope, LocationUm location, uint slotNr);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddDirectArea(IntPtr instance, Area area, uint offset);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddDirectDB(IntPtr instance, Area area, int dbNr, uint offset);

            /// <summary>
            /// A ulong carries at most 8 bytes, so longer constants have to go through
            /// BinWriterUmAddImmediateLong as a byte array.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddImmediate(IntPtr instance, ulong constant);

            /// <summary>
            /// The array is marshalled as a pointer to its first element for the duration of the
            /// call, and a null array arrives as a null pointer. The pointer carries no length, so
            /// len has to match the array size.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddImmediateLong(IntPtr instance, byte[] bytes, uint len);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddIndirectConst(IntPtr instance, bool typeSafeFlag, bool grantedFlag, Scope scope, uint ptrNr, uint offset);

            /// <summary>
            /// This differs from BinWriterUmAddIndirectConst only in its last two arguments, which
            /// give a second scope and slot number instead of a fixed offset.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmAddIndirectSlot(IntPtr instance, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, Scope slotScope, uint slotNr);

            /// <summary>
            /// Bytes are delivered by calling callback once per byte. The marshalled delegate is
            /// kept alive only while this call runs, so the native side must not keep the function
            /// pointer afterwards.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void BinWriterUmGetBytes(IntPtr instance, GetByteCallback callback);
        }

        /// <summary>
        /// Encrypt processes a raw byte range and emits its output through the callback. Finalize
        /// takes no input at all, so whatever it produces also arrives only through the callback it
        /// is given.
        /// </summary>
        internal static class CsiEncoder
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateCsiEncoderUm(IntPtr publicId, IntPtr targetId, IntPtr tag);

            /// <summary>
            /// ptr is raw unmanaged memory rather than an array, so the caller must keep at least
            /// count bytes valid there for the whole call.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void CsiEncoderUmEncrypt(IntPtr instance, IntPtr ptr, uint count, GetByteCallback writeByteCallback);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void CsiEncoderUmFinalize(IntPtr instance, GetByteCallback writeByteCallback);
        }

        /// <summary>
        /// Store takes a buffer pointer, its length and an alignment byte, and returns a uint
        /// result. The table's content is read back one byte at a time with
        /// ImmediateLongTableGetBytes.
        /// </summary>
        internal static class ImmediateLongTable
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateImmediateLongTableUm();

            /// <summary>
            /// Unlike the uint lengths used elsewhere in this class, bufferLength is a signed int.
            /// </summary>
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern uint ImmediateLongTableStore(IntPtr instance, IntPtr buffer, int bufferLength, byte alignment);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void ImmediateLongTableSetSearchPoint(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void ImmediateLongTableGetBytes(IntPtr instance, GetByteCallback callback);
        }

        /// <summary>
        /// Neither function takes an instance first. AddKey builds a handle from raw key bytes, and
        /// GenKey takes seed bytes together with a key handle and returns another handle.
        /// </summary>
        internal static class KeyKeeper
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr KeyKeeperAddKey(IntPtr key, uint keyLen);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr KeyKeeperGenKey(IntPtr seed, uint seedLen, IntPtr keyInstance);
        }

        /// <summary>
        /// An operator is passed to the detector instance through BeginInstruction.
        /// GetHighestLanguageLevel reads a signed int back from that same instance.
        /// </summary>
        internal static class LanguageLevelDetector
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateLanguageLevelDetectorUm();

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern int LanguageLevelDetectorUmGetHighestLanguageLevel(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void LanguageLevelDetectorUmBeginInstruction(IntPtr instance, PlusOperator plusOperator);
        }

        /// <summary>
        /// This is a single call with no instance created beforehand. It takes two identifier
        /// handles and a raw byte range, writes its output through the callback, and also returns
        /// an IntPtr.
        /// </summary>
        internal static class MacCalculator
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr MacCalculatorCalculate(IntPtr publicId, IntPtr targetId, IntPtr ptr, uint count, GetByteCallback writeByteCallback);
        }

        /// <summary>
        /// Create returns the root handle. The four Get functions return handles of sub-objects
        /// that are driven through the nested exchanger classes below, and Write streams the whole
        /// result through a callback.
        /// </summary>
        internal static class OptimizationInfo
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateOptimizationInfoUm(byte v1, byte v2, byte v3, byte v4);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr OptimizationInfoUmGetLifeTimes(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr OptimizationInfoUmGetIndependentFragments(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr OptimizationInfoUmGetSingleAttributes(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr OptimizationInfoUmGetArrayLength(IntPtr instance);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern void OptimizationInfoUmWrite(IntPtr instance, GetByteCallback outputStream);

            /// <summary>
            /// LifeTimes.Kind and LifeTimes.Location are enums passed by their underlying integer
            /// values, so their member order must match the native side.
            /// </summary>
            internal static class LifeTimesExchanger
            {
                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void LifeTimesExchangerUmSlot(IntPtr instance, LifeTimes.Kind kind, LifeTimes.Location location, uint slotNumber);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void LifeTimesExchangerUmAddressRange(IntPtr instance, LifeTimes.Kind kind, LifeTimes.Location location, uint slotNumber, uint firstCodeAddress, uint lastCodeAddress);
            }

            /// <summary>
            /// Begin and End calls are passed through one to one with no managed bookkeeping, so
            /// the pairing a caller makes reaches native code exactly as made.
            /// </summary>
            internal static class IndependentFragmentsExchanger
            {
                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmBeginParallel(IntPtr instance, uint count);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmBeginSequence(IntPtr instance, uint count, uint firstCodeAddress, uint lastCodeAddress);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmEndParallel(IntPtr instance);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmEndSequence(IntPtr instance);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmGroup(IntPtr instance, uint firstCodeAddress, uint lastCodeAddress);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmLongJump(IntPtr instance, uint codeAddress);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmTISHint(IntPtr instance, uint codeAddress, bool t, bool r);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void IndependentFragmentsExchangerUmTISSequence(IntPtr instance, uint firstCodeAddress, uint lastCodeAddress);
            }

            internal static class SingleAttributesExchanger
            {
                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void SingleAttributesExchangerUmAddBooleanAttribute(IntPtr instance, uint id);

                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void SingleAttributesExchangerUmAddIntAttribute(IntPtr instance, uint id, int value);

                /// <summary>
                /// As with BinWriterUmAddImmediateLong, the array arrives as a bare pointer, and
                /// len carries its size.
                /// </summary>
                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void SingleAttributesExchangerUmAddByteArrayAttribute(IntPtr instance, uint id, byte[] byteArray, uint len);
            }

            internal static class ArrayLengthExchanger
            {
                [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
                internal static extern void ArrayLengthExchangerUmAddArrayElementCount(IntPtr instance, uint sac, int arrayElementCount);
            }
        }

        /// <summary>
        /// There are three ways to create a tag handle: from given bytes, a default, or a random
        /// one. TagUmGetBytes reads any of them back through the callback and, unlike the other
        /// GetBytes functions, also returns an IntPtr.
        /// </summary>
        internal static class Tag
        {
            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateCsiTagUm(IntPtr tag, uint tagLen);

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateCsiDefaultTagUm();

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr CreateCsiRandomTagUm();

            [DllImport(c_CodeGeneratorDll, CharSet = c_CharSet, SetLastError = c_SetLastError)]
            internal static extern IntPtr TagUmGetBytes(IntPtr instance, GetByteCallback callback);
        }
    }

    /// <summary>
    /// Native code receives this delegate as a function pointer taking one byte. Every byte-output
    /// function in this file takes it, so a method group such as Stream.WriteByte can be passed in
    /// directly.
    /// </summary>
    internal delegate void GetByteCallback(byte value);

    /// <summary> Naming convention UmXxxx in parameter lists
    ///  
    /// Locations in source/destination
    /// </summary>
    public enum LocationUm
    {
        /// <summary>
        /// Specifies information about SlotBit - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        SlotBit,

        /// <summary>
        /// Specifies information about Slot8 - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        Slot8,

        /// <summary>
        /// Specifies information about Slot16 - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        Slot16,

        /// <summary>
        /// Specifies information about Slot32 - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        Slot32,

        /// <summary>
        /// Specifies information about Slot64 - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        Slot64,

        /// <summary>
        /// Specifies information about SlotReal.
        /// </summary>
        SlotReal,

        /// <summary>
        /// Specifies information about Pointer - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        Pointer,

        /// <summary>
        /// Specifies information about undef - specifies the memory 
        /// location which will either be read from or written to.
        /// </summary>
        undef
    }
}
