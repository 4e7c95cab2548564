/*
 * Lists the areas that AddDirectArea and AddDirectDB take for a direct operand.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public enum Area
	{
		Memory,
		DB
	}
}
