/*
 * Drives one native optimizer instance. Instructions written to a lazily created input sink are
 * optimized, and the result is replayed into a caller-supplied output exchanger through native
 * callbacks. Properties for the DB number dynamic range and for the instruction language level and
 * subset are kept locally and pushed as grouped native calls at the start of every Optimize. All
 * other properties go straight to native code. After each native call, any error recorded by the
 * exception sink's callbacks is rethrown.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using System.Text;
using System.Text.RegularExpressions;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    public class MC7PlusOptimizer : IMC7PlusOptimizer, IDisposable
    {
        /// <summary>
        /// Only the keys "min" and "max" reach this dictionary, filled by SetProperty; Optimize
        /// requires both of them or neither.
        /// </summary>
        private readonly Dictionary<string, uint> m_DynRange = new Dictionary<string, uint>();
        /// <summary>
        /// Only the keys "languagelevel" and "subset" reach this dictionary; a missing key becomes
        /// 10 when Optimize runs.
        /// </summary>
        private readonly Dictionary<string, uint> m_Instructions = new Dictionary<string, uint>();
        private readonly InstancePointer m_InstancePtr;
        /// <summary>
        /// Created on the first GetInputExchanger or Optimize call, so an Optimize without earlier
        /// input passes a new sink that has received no instructions.
        /// </summary>
        private readonly Lazy<InstructionsSink> m_InstructionsSink;
        private readonly UnmanagedExceptionSink m_ExceptionSink = new UnmanagedExceptionSink();

        private LifeTimes.IExchanger m_LitiOutput;
        private IndependentFragments.IExchanger m_IndeOutput;

        /// <summary>
        /// Both delegates are held in fields so they stay reachable while the native optimizer
        /// holds them; they write to the same sink, so a later error replaces an earlier one.
        /// </summary>
        private readonly NativeApi.ExceptionThrownCallback OnExceptionThrownCallback;
        private readonly NativeApi.ExpectedExceptionThrownCallback OnExpectedExceptionThrownCallback;

        public MC7PlusOptimizer()
        {
            this.OnExceptionThrownCallback = new NativeApi.ExceptionThrownCallback(m_ExceptionSink.ExceptionThrownCallback);
            this.OnExpectedExceptionThrownCallback = new NativeApi.ExpectedExceptionThrownCallback(m_ExceptionSink.ExpectedExceptionThrownCallback);
            m_InstancePtr = new InstancePointer(NativeApi.PlusOptimizer.CreateMC7PlusOptimizer(this.OnExceptionThrownCallback, this.OnExpectedExceptionThrownCallback));
            m_InstructionsSink = new Lazy<InstructionsSink>(() => new InstructionsSink());
        }
        public void Dispose()
        {
            this.m_InstancePtr.Dispose();
            // Checks IsValueCreated so that disposing never creates a sink only to release it.
            if (m_InstructionsSink.IsValueCreated)
            {
                m_InstructionsSink.Value.Dispose();
            }
        }

        public IMC7plusExchange2 GetInputExchanger()
        {
            return m_InstructionsSink.Value;
        }

        public void Optimize(IMC7plusExchange2 mc7plusOutput, IEnumerable<MC7PlusOptimization> optimizations)
        {
            Optimize(mc7plusOutput, optimizations, null);
        }

        public void Optimize(IMC7plusExchange2 mc7plusOutput, IEnumerable<MC7PlusOptimization> optimizations, string debugOutput)
        {
            // Pushes the stored properties first, so a range with only one half set throws
            // InvalidOperationException before optimization starts.
            SetComboProperties();
            // Native code reads the input sink and calls these delegates for the output, and each
            // delegate forwards to mc7plusOutput. The operand callbacks carry no uid, so 0 is
            // passed; the slot callback carries no location, so Location.Register is supplied.
            NativeApi.PlusOptimizer.MC7PlusOptimizerOptimize(m_InstancePtr,
                m_InstructionsSink.Value.InstancePointer,
                GetOptimizationEnabledLookUp(optimizations),
                new NativeApi.PlusOptimizer.BeginInstructionCallback(mc7plusOutput.BeginInstruction),
                new NativeApi.PlusOptimizer.AddTypeCallback(mc7plusOutput.AddType),
                (scope, location, nr) => mc7plusOutput.AddDirectNative(0, scope, location, nr), // scope location slotnr
                (area, offset) => mc7plusOutput.AddDirectArea(0, area, offset), // area offset
                (area, dbNr, offset) => mc7plusOutput.AddDirectDB(0, area, dbNr, offset), // area byteoffset
                (type, constant) => mc7plusOutput.AddImmediate(0, type, constant), // optype constant 
                (type, bytes, len) =>
                {
                    // Copies len bytes from the native buffer into a managed array, since
                    // AddImmediateLong takes a byte[]; for example, len 16 gives a 16-byte array.
                    var buffer = new byte[len];
                    Marshal.Copy(bytes, buffer, 0, (int)len);
                    mc7plusOutput.AddImmediateLong(0, type, buffer);
                },
                new NativeApi.PlusOptimizer.AddIndirectConstCallback(mc7plusOutput.AddIndirect), // wasTypeSafe wasgranted ptrscope ptrnr byteoffset
                 // optype:indirect   wastypecheck wasgranted ptrscope 
                (uid, typeSafeFlag, grantedFlag, scope, nr, slotScope, slotNr) => mc7plusOutput.AddIndirect(uid, typeSafeFlag, grantedFlag, scope, nr, slotScope, Location.Register, slotNr)
            );
            this.ThrowIfNecessary();
        }

        private static NativeApi.PlusOptimizer.IsOptimizationEnabledCallback GetOptimizationEnabledLookUp(IEnumerable<MC7PlusOptimization> optimizations)
        {
            // A null collection enables every optimization, while an empty one enables none
            // because its lookup holds no names.
            if (null == optimizations)
            {
                return new NativeApi.PlusOptimizer.IsOptimizationEnabledCallback(opt => true);
            }
            // Keys are each item's ToString text, compared case-sensitively with the name native
            // code asks about; for example, a collection holding only X answers true for "X" and
            // false for any other name.
            var lookup = optimizations.ToLookup(opt => opt.ToString());
            return new NativeApi.PlusOptimizer.IsOptimizationEnabledCallback(lookup.Contains);
        }

        private void ThrowIfNecessary()
        {
            this.m_ExceptionSink.ThrowIfNecessary();
        }

        private void SetComboProperties()
        {
            // Only "min" and "max" can be keys, so a count of 1 means exactly one half of the
            // range was set.
            if (m_DynRange.Count > 0 && m_DynRange.Count < 2)
            {
                throw new InvalidOperationException($"Expect dbnumberdynrange/min and dbnumberdynrange/max are set simultaneously");
            }
            if (m_DynRange.Count == 2)
            {
                NativeApi.PlusOptimizer.MC7PlusOptimizerSetDynDbRangeProperties(
                    m_InstancePtr, m_DynRange["min"], m_DynRange["max"]
                );

                this.ThrowIfNecessary();
            }

            // For example, with only instructions/languagelevel set to 12, the native call
            // receives 12 and 10.
            if (!m_Instructions.TryGetValue("languagelevel", out var languageLevel))
            {
                languageLevel = 10;
            }
            if (!m_Instructions.TryGetValue("subset", out var subset))
            {
                subset = 10;
            }
            NativeApi.PlusOptimizer.MC7PlusOptimizerSetInstructionsProperties(
                m_InstancePtr, languageLevel, subset
            );

            this.ThrowIfNecessary();
        }

        public void SetLifeTimesExchanger(LifeTimes.IExchanger litiOutput)
        {
            m_LitiOutput = litiOutput;
        }
        public void SetIndependetFragmentsExchanger(IndependentFragments.IExchanger indeOutput)
        {
            m_IndeOutput = indeOutput;
        }

        public bool SetProperty(string name, string value)
        {
            // Names matching these selector/value pairs are stored locally and return true without
            // any native call; their value must parse as uint, or uint.Parse throws.
            var regex = new Regex(@"(?<selector>dbnumberdynrange)/(?<value>min|max)|(?<selector>instructions)/(?<value>languagelevel|subset)");
            var match = regex.Match(name);
            if (match.Success)
            {
                switch (match.Groups["selector"].Value)
                {
                    case "dbnumberdynrange":
                        m_DynRange[match.Groups["value"].Value] = uint.Parse(value);
                        return true;
                    case "instructions":
                        m_Instructions[match.Groups["value"].Value] = uint.Parse(value);
                        return true;
                }
            }
            bool ret;
            // Other names go to native code as null-terminated ASCII, with non-ASCII characters
            // becoming '?', and a null value concatenates as an empty string.
            var nameBytesNullTerminated = Encoding.ASCII.GetBytes(name + "\0");
            var valueBytesNullTerminated = Encoding.ASCII.GetBytes(value + "\0");
            unsafe
            {
                fixed (byte* name_native = nameBytesNullTerminated)
                fixed (byte* val_native = valueBytesNullTerminated)
                {
                    ret = NativeApi.PlusOptimizer.MC7PlusOptimizerSetProperty(
                     m_InstancePtr, new IntPtr(name_native), new IntPtr(val_native)
                    );
                }
            }
            m_ExceptionSink.ThrowIfNecessary();
            // The native result is returned only after any recorded error has been thrown.
            return ret;
        }
    }
}
