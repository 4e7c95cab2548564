using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	/// <summary>
	/// An error that a native library reported.
	/// </summary>
	public class MC7plusException : Exception
	{
		public MC7plusException(string message)
			: base(message)
		{
		}
	}
}
