namespace Garvelix.Mapping
{
	/// <summary>
	/// Options for formatting entity information when <see cref="IDescriptiveEntity.ToString"/> is called.
	/// </summary>
	public enum EntityInformationFormattingType
	{
		/// <summary>
		/// Only a single line, containing the name, will be returned.
		/// </summary>
		NameOnly,
		/// <summary>
		/// One or two lines will be returned, with the main name on the first line, and
		/// optionally an extra piece of information on the second.
		/// </summary>
		SingleLine,
		/// <summary>
		/// One, two or three lines will be returned, with the main name on the first line,
		/// and the first and second optional strings on subsequent lines, if they're 
		/// available.
		/// </summary>
		MultipleLine
	}
}
