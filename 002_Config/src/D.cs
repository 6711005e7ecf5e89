/*
 * Appends each client (CL>) or server (SV>) debug message as one line to lift.log through
 * FilesTool.
 */
using UnityEngine;

public static class D
{
    public static void cl(string msg)
    {
        FilesTool.Append2FileRT("lift.log", "CL> " + msg + "\n");
    }

    public static void sv(string msg)
    {
        FilesTool.Append2FileRT("lift.log", "SV> " + msg + "\n");
    }

}
