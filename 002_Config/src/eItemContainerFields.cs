/// <summary>
/// POSITION takes slots 2 to 4 (x, y, z) and ORIENT slot 5.
/// </summary>
public enum eItemContainerFields 
{
    POSITION = 2,
    POSITION_Y = 3,
    POSITION_Z = 4,
    ORIENT = 5,
    _END
}
