/// <summary>
/// Values are gaps, so POSITION and ORIENT each span a three-slot range starting at 2 and 5.
/// </summary>
public enum eItemContainerFields 
{
    POSITION = 2,
    ORIENT = 5,
    _END
}
