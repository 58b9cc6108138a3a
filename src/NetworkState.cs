/// <summary>
/// The result of a server call. NetworkManager reports success as NORMAL; the screens test the same
/// value under the names NETWORK_COMPLETE, SUCCESS and NS_Success.
/// </summary>
public enum NetworkState
{
    NORMAL,
    ERROR,
    NEED_LOGIN,

    NETWORK_COMPLETE = NORMAL,
    SUCCESS = NORMAL,
    NS_Success = NORMAL,
}
