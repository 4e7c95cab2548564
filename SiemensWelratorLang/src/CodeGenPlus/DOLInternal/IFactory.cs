/*
 * Builds the code generator's parts: a binary writer that fills a code stream and an
 * immediate-long table, a language level detector, optimization info, a MAC calculator and a CSI
 * stream. Every part it returns is disposable.
 */
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal
{
	public interface IFactory
	{
		IOptimizationInfo CreateOptimizationInfo(byte v1, byte v2, byte v3, byte v4);

		CsiStream CreateCsiStream(Stream dataOutput, object publicId, object targetId, int csiMode, byte[] mac);

		IMC7plusBinaryWriter CreateMC7plusBinaryWriter(Stream codeOutput, IImmediateLongTable ilt);

		IMC7plusUsedLanguageLevelDetector CreateMc7PlusUsedLanguageLevelDetector();

		IImmediateLongTable CreateImmediateLongTable();

		IMacCalculator CreateMacCalculator();
	}
}
