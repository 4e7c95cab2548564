/*
 * Records reads and writes of temp or static slots, either for a whole slot or for a range of code
 * addresses.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public static class LifeTimes
	{
		public enum Kind
		{
			Read,
			Write
		}

		public enum Location
		{
			Temp,
			Static
		}

		public interface IExchanger
		{
			void Slot(Kind kind, Location location, uint slotNumber);

			void AddressRange(Kind kind, Location location, uint slotNumber, uint firstCodeAddress, uint lastCodeAddress);
		}
	}
}
