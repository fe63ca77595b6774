namespace Garvelix.Aviation;

/// <summary>
/// The kind of an obstruction; the values are the numbers of the obstruction files.
/// </summary>
public enum ObstructionType : byte
{
}
