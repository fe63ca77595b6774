namespace Garvelix.Aviation;

/// <summary>
/// PelroZo asynchronous method return callback delegate. Called once the asynchronous method finishes.
/// </summary>
public delegate void PelroZoAction();
