/*
 * Encodes MC7plus instructions one at a time through a native writer. BeginInstruction first
 * flushes the previous instruction, then creates a new native writer for the new operator and
 * flags, bound to the shared immediate long table. The Add calls append the current instruction's
 * type and operands to that writer, so they need one created by BeginInstruction. Flush copies the
 * native bytes to the output stream, counts them in m_CurrentSAC and releases the writer. The
 * caller supplies the output stream and the table and keeps ownership of them.
 */
using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal class MC7plusBinaryWriter : IMC7plusBinaryWriter
	{
		private Stream m_Output;
		private ImmediateLongTable m_ImmediateLongTable;
		/// <summary>
		/// Bytes written to the output since construction; for example, instructions of 4 and 6
		/// bytes give 4 after the second BeginInstruction and 10 after Dispose.
		/// </summary>
		private uint m_CurrentSAC;
		private InstancePointer m_BinWriterUm;

		public MC7plusBinaryWriter(Stream output, IImmediateLongTable immediateLongTable)
		{
			if (immediateLongTable == null)
			{
				throw new ArgumentNullException("immediateLongTable");
			}

			m_Output = output ?? throw new ArgumentNullException("output");
			// Other IImmediateLongTable implementations throw InvalidCastException here.
			m_ImmediateLongTable = (ImmediateLongTable) immediateLongTable;
			m_CurrentSAC = 0;
		}

		public void Dispose()
		{
			// The pending instruction is flushed first so its bytes reach the output before the
			// writer is released.
			Flush();
			m_BinWriterUm?.Dispose();
		}

		public void Flush()
		{
			if (m_BinWriterUm == null)
			{
				return;
			}

			NativeApi.BinWriter.BinWriterUmGetBytes(m_BinWriterUm.UnmanagedPtr,
				value =>
				{
					m_Output.WriteByte(value);
					++m_CurrentSAC;
				});

			// Clearing the field makes later Flush calls return early, so the handle is never
			// released twice.
			m_BinWriterUm.Dispose();
			m_BinWriterUm = null;
		}

		public void AddType(PlusType type)
		{
			NativeApi.BinWriter.BinWriterUmAddType(m_BinWriterUm, type);
		}

		public void AddDirectNative(int uid, Scope scope, Location location, uint nr)
		{
			// Location is converted to its native enum; an unknown value throws before the native
			// call.
			NativeApi.BinWriter.BinWriterUmAddDirectNative(m_BinWriterUm, scope, LocationExtensions.ToLocationUm(location), nr);
		}

		public void AddDirectArea(int uid, Area area, uint offset)
		{
			NativeApi.BinWriter.BinWriterUmAddDirectArea(m_BinWriterUm, area, offset);
		}

		public void AddDirectDB(int uid, Area area, int dbNr, uint offset)
		{
			NativeApi.BinWriter.BinWriterUmAddDirectDB(m_BinWriterUm, area, dbNr, offset);
		}

		public void AddImmediate(int uid, PlusType type, ulong constant)
		{
			NativeApi.BinWriter.BinWriterUmAddImmediate(m_BinWriterUm, constant);
		}

		public void AddImmediateLong(int uid, PlusType type, byte[] bytes)
		{
			// A null array throws NullReferenceException when its length is read.
			NativeApi.BinWriter.BinWriterUmAddImmediateLong(m_BinWriterUm, bytes, (uint)bytes.Length);
		}

		public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, uint offset)
		{
			NativeApi.BinWriter.BinWriterUmAddIndirectConst(m_BinWriterUm, typeSafeFlag, grantedFlag, ptrScope, ptrNr, offset);
		}

		public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, Scope slotScope,
			Location slotLocation, uint slotNr)
		{
			NativeApi.BinWriter.BinWriterUmAddIndirectSlot(m_BinWriterUm, typeSafeFlag, grantedFlag, ptrScope, ptrNr, slotScope, slotNr);
		}

		/// <summary>
		/// Counts only flushed instructions; the current instruction's bytes are added at the next
		/// BeginInstruction, Flush or Dispose.
		/// </summary>
		public uint GetCurrentSAC()
		{
			return m_CurrentSAC;
		}

		public void BeginInstruction(int uid, PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag,
			bool noIntFlag, bool negatedFlag)
		{
			Flush();
			m_BinWriterUm = new InstancePointer(NativeApi.BinWriter.CreateBinWriterUm(plusOperator, condition, condFlag, enoFlag, stwFlag, writeFlag,
				noIntFlag, negatedFlag, m_ImmediateLongTable.UnmanagedPtr));
		}
	}
}
