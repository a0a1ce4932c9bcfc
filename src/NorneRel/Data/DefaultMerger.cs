using NorneRel.Utilities;

namespace NorneRel.Data
{
	/// <summary>
	/// The default merger that should work for most games
	/// </summary>
	public class DefaultMerger<T> : DataMergerAbstract<T> where T : new()
	{
		/// <summary>
		/// Adds no behaviour of its own; T must have a public parameterless constructor because of
		/// the constraint.
		/// </summary>
		public DefaultMerger() : base() { }
	}
}
