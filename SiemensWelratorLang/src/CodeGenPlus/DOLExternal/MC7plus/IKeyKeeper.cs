/*
 * Turns key bytes, and seeds under a public key handle, into opaque handles that TargetInfo and
 * CreateCsiStream take.
 */
using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public interface IKeyKeeper : IDisposable
	{
		object AddKey(byte[] key);

		object GenKey(byte[] seed, object publicKeyId);
	}
}
