/*
 * Builds the MC7plus code-generation helpers behind IFactory. Most methods wrap a fresh native
 * handle from NativeApi in an InstancePointer, so each returned object owns its native instance
 * and releases it when disposed. The CSI stream and binary writer instead take objects the caller
 * already holds, and cast them to the concrete interop types.
 */
using System.IO;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal;
using Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus;
using Siemens.Welrator.Lang.MC7Codegenerator.Interop;
using Siemens.Welrator.Lang.CodeGenPlus.DOLExternal.MC7plus;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOL.MC7plus
{
	public partial class Factory : IFactory
	{
		public IOptimizationInfo CreateOptimizationInfo(byte v1, byte v2, byte v3, byte v4)
		{
			// If the native call returns a zero handle, the InstancePointer constructor throws
			// ArgumentNullException, so no wrapper is built around an empty handle.
			var ptr = NativeApi.OptimizationInfo.CreateOptimizationInfoUm(v1, v2, v3, v4);
			return new OptimizationInfo(new InstancePointer(ptr));
		}

		/// <summary>
		/// publicId and targetId are typed as object but cast to InstancePointer, such as the
		/// values KeyKeeper returns; any other type throws InvalidCastException.
		/// </summary>
		public CsiStream CreateCsiStream(Stream dataOutput, object publicId, object targetId, int csiMode, byte[] mac)
			=> new CsiStreamImpl(dataOutput, (InstancePointer)publicId, (InstancePointer)targetId, csiMode, mac);

		/// <summary>
		/// The writer casts ilt to ImmediateLongTable, so only a table from
		/// CreateImmediateLongTable is accepted there.
		/// </summary>
		public IMC7plusBinaryWriter CreateMC7plusBinaryWriter(Stream codeOutput, IImmediateLongTable ilt) => new MC7plusBinaryWriter(codeOutput, ilt);

		public IMC7plusUsedLanguageLevelDetector CreateMc7PlusUsedLanguageLevelDetector()
		{
			var ptr = NativeApi.LanguageLevelDetector.CreateLanguageLevelDetectorUm();
			return new LanguageLevelDetector(new InstancePointer(ptr));
		}

		public IImmediateLongTable CreateImmediateLongTable() => new ImmediateLongTable(new InstancePointer(NativeApi.ImmediateLongTable.CreateImmediateLongTableUm()));

		public IMacCalculator CreateMacCalculator() => new MacCalculator();
	}
}
