namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer
{
	/// <summary>
	/// The optimizer's passes; the native optimizer asks for each by the member's name.
	/// </summary>
	public enum MC7PlusOptimization
	{
		RemoveNop
	}
}
