namespace Garvelix.Mapping
{
	/// <summary>
	/// Describes an object which assists in returning detailed, textual information about
	/// an object's contents, in line with a user's request for detailed formatting.
	/// </summary>
	public interface IDescriptiveEntity
	{
		/// <summary>
		/// Returns a textual description of this entity, formatted according to the 
		/// format parameter provided.
		/// </summary>
		/// <param name="formatting">
		/// A value which identifies the content the description should contain.
		/// </param>
		/// <param name="serviceProvider">
		/// An optional service provider used by this method.
		/// </param>
		/// <returns>
		/// A textual description of the current object.
		/// </returns>
		string ToString(EntityInformationFormattingType formatting, object serviceProvider);
	}
}
