/*
 * Takes the same instruction feed as the writer and reports the highest language level seen, 0
 * before any.
 */
using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public interface IMC7plusUsedLanguageLevelDetector : IMC7plusExchange2, IDisposable
	{
		int HighestLanguageLevel { get; }
	}
}
