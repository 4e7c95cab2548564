namespace Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus
{
	/// <summary>
	/// Operators are passed to the native libraries by number; stubs/OperatorLevels.h gives each
	/// number its language level.
	/// </summary>
	public enum PlusOperator
	{
		Nop = 0,
		Load = 1,
		Transfer = 2,
		Add = 3,
		Swap = 4
	}
}
