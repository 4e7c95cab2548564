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
	}
}
