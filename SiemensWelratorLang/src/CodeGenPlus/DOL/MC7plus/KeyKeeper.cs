/*
 * Passes key bytes or a seed to native key storage and returns the resulting handle as an
 * InstancePointer boxed in an object, which callers later cast back. Dispose releases nothing.
 */
using System;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;
using Siemens.Welrator.Lang.MC7Codegenerator.Interop;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus
{
	public class KeyKeeper : IKeyKeeper
	{
		public object AddKey(byte[] key)
		{
			unsafe
			{
				// The array stays pinned only for the native call; a null key throws
				// NullReferenceException at key.Length.
				fixed (byte* pKey = key)
				{
					var ptr = NativeApi.KeyKeeper.KeyKeeperAddKey((IntPtr)pKey, (uint)key.Length);
					return new InstancePointer(ptr);
				}
			}
		}

		public object GenKey(byte[] seed, object publicKeyId)
		{
			unsafe
			{
				fixed (byte* pSeed = seed)
				{
					// publicKeyId must be an InstancePointer, such as one returned by AddKey, or
					// the cast throws.
					var ptr = NativeApi.KeyKeeper.KeyKeeperGenKey((IntPtr)pSeed, (uint)seed.Length, (InstancePointer)publicKeyId);
					return new InstancePointer(ptr);
				}
			}
		}

		public void Dispose()
		{
		}
	}
}
