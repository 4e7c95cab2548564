/*
 * Lists where a slot operand sits, for AddDirectNative and the slot form of AddIndirect.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public enum Location
	{
		undef,
		Pointer,
		SlotBit,
		Slot8,
		Slot16,
		Slot32,
		Slot64,
		SlotReal,
		Register
	}
}
