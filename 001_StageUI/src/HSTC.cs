/// <summary>
/// Message kinds; values 1 to 3 are log severities.
/// </summary>
public enum HSTC : byte
{
    /// <summary>
    /// None
    /// </summary>
    NOP = 0,
    DEBUG_LOG = 1,
    ERROR_LOG = 2,
    WARNING_LOG = 3,
}
