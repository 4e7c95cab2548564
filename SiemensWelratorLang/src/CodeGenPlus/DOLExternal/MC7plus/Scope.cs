/*
 * Lists the scopes of native operands and of the pointers and slots in indirect operands.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public enum Scope
	{
		Local,
		Global
	}
}
