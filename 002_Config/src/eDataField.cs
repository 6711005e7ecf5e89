/// <summary>
/// GUID and ENTRY take field slots 0 and 1; derived field enums start at 2.
/// </summary>
public enum eDataField
{
    GUID,
    ENTRY,
    _END
}
