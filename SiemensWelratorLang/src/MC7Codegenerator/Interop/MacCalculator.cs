/*
 * Computes a MAC over a byte array in native code, using the public and target handles from a
 * TargetInfo, and gathers the bytes the native callback emits into a new array. It keeps no state,
 * so Dispose does nothing.
 */
using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal class MacCalculator : IMacCalculator
	{
		public void Dispose()
		{
		}

		public byte[] CalcMac(TargetInfo targetInfo, byte[] data)
		{
			// Both ids must be InstancePointer values; they convert implicitly to raw IntPtr
			// handles for the native call.
			return CalcMac_internal(data, (InstancePointer)targetInfo.PublicId, (InstancePointer)targetInfo.TargetId);
		}

		private static byte[] CalcMac_internal(byte[] data, IntPtr pub, IntPtr target)
		{
			unsafe
			{
				// An empty array pins as a null pointer with length 0.
				fixed (byte* ptr = data)
				{
					using (var memoryStream = new MemoryStream())
					{
						NativeApi.MacCalculator.MacCalculatorCalculate(pub, target,
							(IntPtr)ptr, (uint)data.Length,
							(byte value) => memoryStream.WriteByte(value));

						return memoryStream.ToArray();
					}
				}
			}
		}
	}
}
