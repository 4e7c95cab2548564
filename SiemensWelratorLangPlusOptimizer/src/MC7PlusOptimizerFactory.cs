/*
 * Hands out a new MC7PlusOptimizer on each call, and each one owns a native instance that Dispose
 * releases.
 */
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer;

namespace Siemens.Welrator.Lang.PlusOptimizer.Interop
{
    public class MC7PlusOptimizerFactory : IMC7PlusOptimizerFactory
    {
        public IMC7PlusOptimizer CreateMC7PlusOptimizer()
        {
            return new Interop.MC7PlusOptimizer();
        }
    }
}
