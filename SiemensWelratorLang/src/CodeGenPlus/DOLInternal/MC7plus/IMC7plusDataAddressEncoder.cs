/*
 * Declares a disposable data address encoder with no members of its own.
 */
using System;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	public interface IMC7plusDataAddressEncoder : IDisposable
	{
	}
}
