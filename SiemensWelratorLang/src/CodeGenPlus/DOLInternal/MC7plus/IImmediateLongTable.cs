/*
 * Stores aligned byte arrays, returns each one's offset, reuses bytes found after the search
 * point, and writes them all out.
 */
using System;
using System.IO;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public interface IImmediateLongTable : IDisposable
	{
		uint Add(byte[] arr, byte alignment);

		void SetSearchPoint();

		void Write(Stream output);
	}
}
