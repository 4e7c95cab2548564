/*
 * Records how code splits into parallel and sequential fragments and groups by code address
 * ranges, plus long jumps and TIS hints. BeginParallel and EndParallel bracket what lies between
 * them.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public static class IndependentFragments
	{
		public interface IExchanger
		{
			void BeginParallel(uint count);

			void BeginSequence(uint count, uint firstCodeAddress, uint lastCodeAddress);

			void EndParallel();

			void EndSequence();

			void Group(uint firstCodeAddress, uint lastCodeAddress);

			void LongJump(uint codeAddress);

			void TISHint(uint codeAddress, bool t, bool r);

			void TISSequence(uint firstCodeAddress, uint lastCodeAddress);
		}
	}
}
