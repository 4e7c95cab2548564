/*
 * Lists the conditions BeginInstruction takes; each call with IfTrue also sets the condition flag.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	public enum PlusCondition
	{
		Always,
		IfTrue
	}
}
