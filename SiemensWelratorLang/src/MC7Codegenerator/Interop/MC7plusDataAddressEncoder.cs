/*
 * Holds a native data-address encoder handle for its lifetime: the constructor rejects a null
 * InstancePointer with ArgumentException, and Dispose releases the handle through InstancePointer.
 */
using System;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal partial class MC7plusDataAddressEncoder : IMC7plusDataAddressEncoder
	{
		private InstancePointer m_unmanagedPtr;

		public MC7plusDataAddressEncoder(InstancePointer unmanagedPtr)
		{
			if(unmanagedPtr == null)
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
