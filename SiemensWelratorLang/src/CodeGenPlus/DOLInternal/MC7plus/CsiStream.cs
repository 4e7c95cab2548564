using System.IO;

namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal.MC7plus
{
	/// <summary>
	/// A write-only stream that encrypts what is written to it under a tag that GetMac gives.
	/// </summary>
	public abstract class CsiStream : Stream
	{
		public abstract byte[] GetMac();
	}
}
