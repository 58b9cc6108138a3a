/// <summary>
/// The result of a server call.
/// </summary>
public enum NetworkState
{
    SUCCESS,
    ERROR,
    NEED_LOGIN,
}
