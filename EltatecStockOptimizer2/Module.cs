/*
 * Declares a kernel32 LoadLibraryA import and a DllMain that always reports success.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

internal class Module
{
    [DllImport("kernel32.dll")]
    [SuppressUnmanagedCodeSecurity]
    public extern static unsafe IntPtr LoadLibraryA(sbyte *p);

    public unsafe static int DllMain(void *hModule, UInt32 fdwReason, void *lpReserved)
    {
        // Nonzero means success; all three arguments are ignored.
        return 1;
    }
}
