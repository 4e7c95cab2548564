/*
 * Holds the exchanger that records array element counts into optimization info; negative counts
 * are accepted.
 */
namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public static class ArrayLength
	{
		public interface IExchanger
		{
			void AddArrayElementCount(uint sac, int arrayElementCount);
		}
	}
}
