/*
 * Wraps a native language-level detector and feeds it instructions one at a time. Only
 * BeginInstruction reaches the native side, and it passes just the operator; the operand and type
 * callbacks accept their arguments and do nothing. HighestLanguageLevel reads the result back from
 * the same native instance, so it is read after the instructions and before Dispose releases that
 * instance.
 */
using System;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal partial class MC7plusUsedLanguageLevelDetector : IMC7plusUsedLanguageLevelDetector
	{
		/// <summary>
		/// Owns its native instance, released in Dispose.
		/// </summary>
		private InstancePointer m_unmanagedPtr;

		/// <summary>
		/// Null is rejected here, so Dispose never dereferences null.
		/// </summary>
		public MC7plusUsedLanguageLevelDetector(InstancePointer unmanagedPtr)
		{
			if (unmanagedPtr == null)
			{
				throw new ArgumentException("unmanagedPtr must not be null", "unmanagedPtr");
			}

			m_unmanagedPtr = unmanagedPtr;
		}

		public void Dispose()
		{
			m_unmanagedPtr.Dispose();
		}

		public void BeginInstruction(int uid, PlusOperator plusOperator, PlusCondition condition, bool condFlag, bool enoFlag, bool stwFlag, bool writeFlag, bool noIntFlag, bool negatedFlag)
		{
			// The uid, the condition and all flags are dropped; only the operator affects the
			// detected level.
			NativeApi.LanguageLevelDetector.LanguageLevelDetectorUmBeginInstruction(m_unmanagedPtr, plusOperator);
		}

		/// <summary>
		/// This and each Add method below discard their arguments, so operands and types never
		/// reach the native detector.
		/// </summary>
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
		/// Read it before Dispose, because it queries the native instance that Dispose releases.
		/// </summary>
		public int HighestLanguageLevel => NativeApi.LanguageLevelDetector.LanguageLevelDetectorUmGetHighestLanguageLevel(m_unmanagedPtr);
	}
}
