/*
 * Takes instructions through its input exchanger. Optimize then replays them into an output
 * exchange, leaving out what the listed passes remove. Properties set by name change its checks.
 */
using System;
using System.Collections.Generic;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer
{
	public interface IMC7PlusOptimizer : IDisposable
	{
		IMC7plusExchange2 GetInputExchanger();

		/// <summary>
		/// A null list removes Nops and an empty list keeps them, as the tests show; the fed
		/// instructions are used up, so a second call writes nothing.
		/// </summary>
		void Optimize(IMC7plusExchange2 mc7plusOutput, IEnumerable<MC7PlusOptimization> optimizations);

		void Optimize(IMC7plusExchange2 mc7plusOutput, IEnumerable<MC7PlusOptimization> optimizations, string debugOutput);

		void SetLifeTimesExchanger(LifeTimes.IExchanger litiOutput);

		void SetIndependetFragmentsExchanger(IndependentFragments.IExchanger indeOutput);

		bool SetProperty(string name, string value);
	}
}
