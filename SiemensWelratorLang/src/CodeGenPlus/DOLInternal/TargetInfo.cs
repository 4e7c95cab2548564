namespace Siemens.Welrator.Lang.CodeGenPlus.DOLInternal
{
	/// <summary>
	/// The key handles that a MAC is calculated with, as KeyKeeper returns them.
	/// </summary>
	public class TargetInfo
	{
		public object PublicId { get; set; }

		public object TargetId { get; set; }
	}
}
