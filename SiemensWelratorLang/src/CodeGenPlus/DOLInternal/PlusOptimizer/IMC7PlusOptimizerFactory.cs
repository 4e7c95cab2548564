/*
 * Creates an optimizer, which the caller must dispose.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer
{
	public interface IMC7PlusOptimizerFactory
	{
		IMC7PlusOptimizer CreateMC7PlusOptimizer();
	}
}
