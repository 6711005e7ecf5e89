using System.Runtime.InteropServices;
using UnityEngine;

/// <summary>
/// Bindings to the native server library; array sizes must match the param notes.
/// </summary>
public static class ServerRebaseDLL
{
    /// <param name="prefix">256 byte array</param>
    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern void dll_set_log_prefix([In][Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] byte[] prefix);

    /// <param name="root_path">256 byte array</param>
    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern void dll_set_files_root([In][Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 256)] byte[] root_path);

    /// <param name="ip">16 bytes for ip and free space for extra features in future</param>
    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern void dll_start([In][Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 16)] byte[] ip, int port, int instanceId, int missionID);

    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern void dll_pulse();

    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern void dll_stop();

    /// <param name="buff"> 1024 bytes buffer for logs </param>
    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern int dll_get_log_msg([In][Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 1024)] byte[] buff);


    /// <summary>
    /// Fills a 4096-byte buffer and returns an int.
    /// </summary>
    [DllImport("GameServer", CharSet = CharSet.Ansi)]
    public static extern int dll_get_gizmos([In][Out, MarshalAs(UnmanagedType.LPArray, SizeConst = 4096)] byte[] buff);

}
