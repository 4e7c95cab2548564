/*
 * Gathers records through four exchangers and writes them to a stream, after the four bytes given
 * at its creation.
 */
using System;
using System.IO;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public interface IOptimizationInfo : IDisposable
	{
		LifeTimes.IExchanger GetLifeTimes();

		IndependentFragments.IExchanger GetIndependentFragments();

		SingleAttributes.IExchanger GetSingleAttributes();

		ArrayLength.IExchanger GetArrayLength();

		void Write(Stream output);
	}
}
