/*
 * Maps each managed Location value one to one onto the native LocationUm enum. Any value outside
 * the eight listed cases, such as an integer cast to Location, throws ArgumentException.
 */
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.MC7Codegenerator.Interop
{
	public static class LocationExtensions
	{
		public static LocationUm ToLocationUm(this Location loc)
		{
			switch (loc)
			{
				case Location.undef: return LocationUm.undef;
				case Location.Pointer: return LocationUm.Pointer;
				case Location.SlotBit: return LocationUm.SlotBit;
				case Location.Slot8: return LocationUm.Slot8;
				case Location.Slot16: return LocationUm.Slot16;
				case Location.Slot32: return LocationUm.Slot32;
				case Location.Slot64: return LocationUm.Slot64;
				case Location.SlotReal: return LocationUm.SlotReal;

				default:
					throw new System.ArgumentException("loc");
			}
		}
	}
}
