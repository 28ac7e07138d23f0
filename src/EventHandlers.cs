/// <summary>
/// Signals that something happened to the sender.
/// </summary>
public delegate void SimpleEventHandler(object sender);

/// <summary>
/// Signals that something happened, with nothing more to tell.
/// </summary>
public delegate void BasicEventHandler();
