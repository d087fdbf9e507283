/// <summary>
/// A callback with no arguments and no result, only a signal.
/// </summary>
public delegate void Callback();
