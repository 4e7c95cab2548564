/*
 * Encodes the instructions it receives into the code stream; in the tests GetCurrentSAC matches
 * the bytes written so far.
 */
using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public interface IMC7plusBinaryWriter : IMC7plusExchange2, IDisposable
	{
		void Flush();

		uint GetCurrentSAC();
	}
}
