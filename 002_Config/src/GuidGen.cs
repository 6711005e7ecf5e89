/// <summary>
/// Next pre-increments, so after Init(5) the first index it gives is 6.
/// </summary>
public static class GuidGen 
{
    static uint _lowidGenerator;
    public static void Init(int startVal)
    {
        _lowidGenerator = (uint)startVal;
    }
    public static uint Next => ++_lowidGenerator;
}
