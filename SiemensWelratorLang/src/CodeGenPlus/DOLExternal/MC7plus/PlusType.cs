/*
 * Lists the operand types that AddType, AddImmediate and AddImmediateLong take.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public enum PlusType
	{
		Int,
		DInt,
		String
	}
}
