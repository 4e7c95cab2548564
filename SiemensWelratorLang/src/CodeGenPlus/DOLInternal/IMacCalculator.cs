/*
 * Computes a MAC over data under the two key handles of a TargetInfo.
 */
using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal
{
	public interface IMacCalculator : IDisposable
	{
		byte[] CalcMac(TargetInfo targetInfo, byte[] data);
	}
}
