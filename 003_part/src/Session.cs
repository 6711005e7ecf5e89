/// <summary>
/// The network session a player is bound to.
/// </summary>
public class Session {
}
