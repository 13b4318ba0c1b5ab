/// <summary>
/// The error code of a server response; every other value is a failure.
/// </summary>
public enum ErrorCode
{
    NoError = -1
}
