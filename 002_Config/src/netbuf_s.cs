/*
 * Keeps a byte buffer with a write cursor (length) and a read cursor (reader). The add methods
 * append values in the machine's byte order through BitConverter, and the get methods read them
 * back in the same order. Writes check no capacity, so going past the end of data throws from
 * BlockCopy or the array indexer. Reads go through checkRead. Strings are UTF-8 with a zero
 * terminator. Values must be read in the order they were added.
 */
using System;
using System.Text;


public class netbuf_s
{
    public netbuf_s()
    {
        data = new byte[256];
    }

    public netbuf_s(int nsize)
    {
        data = new byte[nsize];
    }

    /// <summary>
    /// Both cursors go back to zero; the old bytes stay unless fillDataNull is set.
    /// </summary>
    public void Reset(bool fillDataNull = false)
    {
        reader = 0;
        length = 0;

        if (fillDataNull)
        {
            Array.Clear(data, 0, data.Length);
        }
    }
    public void ResetReader()
    {
        reader = 0;
    }

    public void append(byte[] srcData, int srcOffset, int count)
    {
        // If length + count goes past data.Length, BlockCopy throws ArgumentException and length
        // is left unchanged.
        System.Buffer.BlockCopy(srcData, srcOffset, data, length, count);
        length += count;
    }

    public void addNetIndex<T>(T val)
    {
        // Written unsigned, so indices up to 65535 fit.
        System.Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToUInt16(val)), 0, data, length, 2);
        length += 2;
    }

    public void addByte<T>(T val)
    {
        data[length++] = Convert.ToByte(val);
    }
    public void addShort<T>(T val)
    {
        // Accepts -32768..32767, but getShort returns UInt16, so -1 reads back as 65535.
        System.Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt16(val)), 0, data, length, 2);
        length += 2;
    }
    public void addInt<T>(T val)
    {
        System.Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt32(val)), 0, data, length, 4);
        length += 4;
    }

    public void addLong<T>(T val)
    {
        System.Buffer.BlockCopy(BitConverter.GetBytes(Convert.ToInt64(val)), 0, data, length, 8);
        length += 8;
    }

    public void addFloat(float val)
    {
        System.Buffer.BlockCopy(BitConverter.GetBytes(val), 0, data, length, 4);
        length += 4;
    }

    public void addStr(string str)
    {
        byte[] arr = Encoding.UTF8.GetBytes(str);
        System.Buffer.BlockCopy(arr, 0, data, length, arr.Length);
        length += arr.Length;
        // A string of n bytes takes n+1. An embedded '\0' ends the string early when it is read
        // back.
        data[length++] = 0;
    }

    private void checkRead(int count)
    {
        // The readable end is the smaller of length and data.Length. Example: length 10, reader 8,
        // count 4 gives 4 > 2, so it throws. Subtracting instead of adding reader + count avoids
        // overflow.
        if (reader < 0 || count > Math.Min(length, data.Length) - reader)
            throw new IndexOutOfRangeException();
    }

    public byte getByte()
    {
        checkRead(1);
        return data[reader++];
    }

    public UInt16 getNetIndex() { return getUShort(); }

    public UInt16 getUShort()
    {
        checkRead(2);
        UInt16 val = BitConverter.ToUInt16(data, reader);
        reader += 2;
        return val;
    }
    public UInt16 getShort()
    {
        checkRead(2);
        UInt16 val = BitConverter.ToUInt16(data, reader);
        reader += 2;
        return val;
    }
    public float getFloat()
    {
        checkRead(4);
        float val = BitConverter.ToSingle(data, reader);
        reader += 4;
        return val;
    }

    public string getStr()
    {
        int len = 0;

        // Even an empty string needs its terminator byte, so at least one readable byte is
        // required.
        checkRead(1);
        int limit = Math.Min(length, data.Length);
        // Stops the scan after 4096 bytes, which truncates longer strings.
        while (reader + len < limit && data[reader + len] != 0 && len <= 4095) { len++; }
        // If no terminator is found before limit, len reaches limit - reader and reader ends one
        // past limit, so the next checked read throws.
        string str = Encoding.UTF8.GetString(data, reader, len);
        reader += len;
        reader += 1;//terminate

        return str;
    }

    public int getInt()
    {
        checkRead(4);
        Int32 val = BitConverter.ToInt32(data, reader);
        reader += 4;
        return val;
    }
    public uint getUInt()
    {
        checkRead(4);
        UInt32 val = BitConverter.ToUInt32(data, reader);
        reader += 4;
        return val;
    }

    public Int64 getLong()
    {
        checkRead(8);
        Int64 val = BitConverter.ToInt64(data, reader);
        reader += 8;
        return val;
    }

    public UInt64 getULong()
    {
        checkRead(8);
        UInt64 val = BitConverter.ToUInt64(data, reader);
        reader += 8;
        return val;
    }
    /// <summary>
    /// Backing store, sized once by the constructor.
    /// </summary>
    public byte[] data;
    /// <summary>
    /// Offset of the next byte to read.
    /// </summary>
    public int reader;
    /// <summary>
    /// Count of bytes written, which is also the offset of the next write.
    /// </summary>
    public int length;
}
