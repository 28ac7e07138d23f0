/// <summary>
/// Declared in the global namespace; takes a status message as a string.
/// </summary>
public delegate void StatusMessageHandler(string Message);
