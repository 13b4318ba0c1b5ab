// Stands in for Unibill's UnibillState (the result handed to onBillerReady).
public enum UnibillState
{
    SUCCESS,
}
