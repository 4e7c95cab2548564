using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.PlusOptimizer
{
	/// <summary>
	/// An error that the native optimizer expects to meet in valid use, such as code beyond the
	/// allowed language level; the reason is the message.
	/// </summary>
	public class ExpectedErrorException : Exception
	{
		public enum Kind
		{
			SLICE
		}

		public Kind ErrorKind { get; }

		public string[] Parameters { get; }

		public ExpectedErrorException(Kind kind, string reason, string[] parameters)
			: base(reason)
		{
			ErrorKind = kind;
			Parameters = parameters;
		}
	}
}
