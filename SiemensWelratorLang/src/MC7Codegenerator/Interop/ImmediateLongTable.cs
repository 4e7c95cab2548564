/*
 * Wraps a native immediate long table. Add pins a byte array and stores it with an alignment,
 * returning the native store's uint result. SetSearchPoint marks the native table. Write streams
 * the table's bytes one at a time through a callback. MC7plusBinaryWriter reads UnmanagedPtr to
 * bind each native instruction writer to this same table, so all instructions share its entries.
 */
using System;
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	internal class ImmediateLongTable : IImmediateLongTable
	{
		internal InstancePointer UnmanagedPtr { get; }

		public ImmediateLongTable(InstancePointer unmanagedPtr)
		{
			if (unmanagedPtr == null)
			{
				throw new ArgumentException("unmanagedPtr must not be null", "unmanagedPtr");
			}

			UnmanagedPtr = unmanagedPtr;
		}

		public uint Add(byte[] arr, byte alignment)
		{
			return Add_internal(arr, alignment);
		}

		public void SetSearchPoint()
		{
			NativeApi.ImmediateLongTable.ImmediateLongTableSetSearchPoint(UnmanagedPtr.UnmanagedPtr);
		}

		public void Write(System.IO.Stream output)
		{
			NativeApi.ImmediateLongTable.ImmediateLongTableGetBytes(UnmanagedPtr.UnmanagedPtr,
				(byte value) => output.WriteByte(value));
		}

		private uint Add_internal(byte[] arr, byte alignment)
		{
			if (arr == null)
			{
				throw new ArgumentNullException("arr");
			}

			// An alignment of 0 is rejected; 1 and above reach native code unchanged.
			if (alignment < 1)
			{
				throw new ArgumentException("Alignment values should be equal or greater than 1");
			}

			unsafe
			{
				// An empty array pins as a null pointer with length 0.
				fixed (byte* p = arr)
				{
					return NativeApi.ImmediateLongTable.ImmediateLongTableStore(
						UnmanagedPtr.UnmanagedPtr, (IntPtr) p, arr.Length, alignment);
				}
			}
		}

		public void Dispose()
		{
			UnmanagedPtr.Dispose();
		}
	}
}
