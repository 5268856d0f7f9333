namespace LormeMex.Configuration.Interop
{
    using System;

    /// <summary>
    /// Windows Vista and later: the version test and the process token's elevation.
    /// </summary>
    internal static class VistaTools
    {
        /// <summary>
        /// True on Windows NT 6.0 (Vista) or later.
        /// </summary>
        internal static bool IsVista()
        {
            return Environment.OSVersion.Platform == PlatformID.Win32NT && Environment.OSVersion.Version.Major >= 6;
        }

        /// <summary>
        /// True when the current process runs with a full (elevated) token.
        /// </summary>
        internal static bool IsElevated()
        {
            IntPtr token;
            if (!NativeMethods.OpenProcessToken(NativeMethods.GetCurrentProcess(), NativeMethods.TOKEN_QUERY, out token))
                return false;
            try
            {
                TokenElevationType elevation;
                int length;
                return NativeMethods.GetTokenInformation(token, NativeMethods.TokenElevationTypeClass, out elevation, sizeof(int), out length)
                    && elevation == TokenElevationType.Full;
            }
            finally
            {
                NativeMethods.CloseHandle(token);
            }
        }
    }
}
