/*
 * Declares P/Invoke bindings into the native GameClient library. Text and data cross the boundary
 * through caller-allocated arrays, each with a fixed size declared in its signature, from 16 to
 * 4096 bytes. dll_create_session returns an Int32, and dll_bind_session takes an Int32 sessionId.
 * Boolean results are marshaled as 4-byte Win32 BOOL values.
 */
using System;
using System.Runtime.InteropServices;

internal static class GameClientDll
{
    /// <summary>
    /// The signature declares a 256-byte array for the prefix, passed by pointer as [In][Out] so
    /// native code can both read and write it.
    /// </summary>
    [DllImport("GameClient")]
    public static extern void dll_set_log_prefix(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)] byte[] prefix
    );

    [DllImport("GameClient")]
    public static extern void dll_set_files_root(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 256)] byte[] config_cache_path
    );

    /// <summary>
    /// The destination address is a 16-byte array, and both ports are unsigned 16-bit values, so
    /// they range from 0 to 65535.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern Int32 dll_create_session(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 16)] byte[] dstIP4,
        UInt16 dstPort,
        UInt16 portThisClient
    );

    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern Boolean dll_bind_session(
        Int32 sessionId
    );


    [DllImport("GameClient")]
    public static extern void dll_do_pulse(
        float dt
    );

    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.U4)]
    public static extern UInt32 dll_get_server_frame(
    );

    /// <summary>
    /// meta is a two-element Int32 array and nbuf is a 511-byte buffer. Both are [In][Out], so
    /// native code can write into the caller's arrays during the call.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern Boolean dll_next_packet(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I4, SizeConst = 2)] Int32[] meta,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 511)] byte[] nbuf
    );

    /// <summary>
    /// length is passed separately from the 511-byte buffer. isReliable crosses the boundary as a
    /// plain Int32 rather than a marshaled bool.
    /// </summary>
    [DllImport("GameClient")]
    public static extern void dll_send_cmd(
        Int32 cmd,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 511)] byte[] bitbuffer,
        Int32 length,
        Int32 isReliable
    );

    [DllImport("GameClient")]
    public static extern void dll_out_process(
    );

    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.R4)]
    public static extern float dll_get_rtt(
    );

    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.Bool)]
    public static extern Boolean dll_is_connected(
    );

    [DllImport("GameClient")]
    public static extern void dll_close(
    );

    /// <summary>
    /// The log buffer is declared as 1024 bytes, and the Int32 result is returned separately from
    /// what is written into it.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int dll_get_log_msg(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 1024)] byte[] buff
    );

    /// <summary>
    /// dbc_typename and dbc_guid_id both take 16-byte type arrays and write into a 4096-byte output
    /// buffer, returning an Int32.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int dbc_typename(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 16)] byte[] _type,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 16)] byte[] _name,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 4096)] byte[] buff);

    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int dbc_guid_id(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 16)] byte[] _type,
        UInt32 _id,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 4096)] byte[] buff);

    /// <summary>
    /// Takes two unsigned 32-bit keys and a 4096-byte output buffer.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.I4)]
    public static extern int lz_text(
        UInt32 guid,
        UInt32 locale,
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 4096)] byte[] buff);

    /// <summary>
    /// Takes a 2048-byte buffer and returns an unsigned 32-bit value.
    /// </summary>
    [DllImport("GameClient")]
    [return: MarshalAs(UnmanagedType.U4)]
    public static extern UInt32 sfh(
        [In][Out, MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1, SizeConst = 2048)] byte[] buff);
}
