/*
 * Records attributes by numeric id: a flag, an int or a byte array.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public static class SingleAttributes
	{
		public interface IExchanger
		{
			void AddBooleanAttribute(uint id);

			void AddIntAttribute(uint id, int value);

			void AddByteArrayAttribute(uint id, byte[] byteArray);
		}
	}
}
