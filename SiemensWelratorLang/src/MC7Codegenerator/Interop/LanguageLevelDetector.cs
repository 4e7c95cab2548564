/*
 * Receives instruction callbacks only to report the highest language level used. BeginInstruction
 * forwards each instruction's operator to a native detector. HighestLanguageLevel asks that
 * detector for its current result. The type and operand callbacks have empty bodies, so only the
 * operators passed in ever reach native code.
 */
using System;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal class LanguageLevelDetector : IMC7plusUsedLanguageLevelDetector
	{
		private InstancePointer m_UnmanagedPtr;

		public LanguageLevelDetector(InstancePointer unmanagedPtr)
		{
			// A null pointer throws ArgumentException rather than ArgumentNullException.
			m_UnmanagedPtr = unmanagedPtr ?? throw new ArgumentException("unmanagedPtr must not be null", "unmanagedPtr");
		}

		public void Dispose()
		{
			m_UnmanagedPtr.Dispose();
		}

		public void BeginInstruction(int uid, PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag, bool noIntFlag, bool negatedFlag)
		{
			// Only the operator is forwarded; uid, condition and all flags are ignored.
			NativeApi.LanguageLevelDetector.LanguageLevelDetectorUmBeginInstruction(m_UnmanagedPtr, plusOperator);
		}

		public void AddType(PlusType type)
		{
		}

		public void AddDirectNative(int uid, Scope scope, Location location, uint nr)
		{
		}

		public void AddDirectArea(int uid, Area area, uint offset)
		{
		}

		public void AddDirectDB(int uid, Area area, int dbNr, uint offset)
		{
		}

		public void AddImmediate(int uid, PlusType type, ulong constant)
		{
		}

		public void AddImmediateLong(int uid, PlusType type, byte[] bytes)
		{
		}

		public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, uint offset)
		{
		}

		public void AddIndirect(int uid, bool typeSafeFlag, bool grantedFlag, Scope ptrScope, uint ptrNr, Scope slotScope, Location slotLocation, uint slotNr)
		{
		}

		/// <summary>
		/// Queried from native code on every read, not cached, so it reflects every
		/// BeginInstruction call made so far.
		/// </summary>
		public int HighestLanguageLevel => NativeApi.LanguageLevelDetector.LanguageLevelDetectorUmGetHighestLanguageLevel(m_UnmanagedPtr);
	}
}
