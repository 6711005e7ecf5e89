/// <summary>
/// Network buffer tagged with an opcode, holding 256 bytes by default.
/// </summary>
public class NetPacket : netbuf_s
{
    public eOpcode cmd;

    public NetPacket(eOpcode cmd, int nsize = 256): base(nsize)
    {
        this.cmd = cmd;
    }
}
