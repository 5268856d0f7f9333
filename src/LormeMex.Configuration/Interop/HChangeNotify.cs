namespace LormeMex.Configuration.Interop
{
    /// <summary>
    /// SHChangeNotify event ids. See MSDN.
    /// </summary>
    internal enum HChangeNotifyEventID
    {
        SHCNE_UPDATEDIR = 0x00001000,
    }

    /// <summary>
    /// SHChangeNotify flags. See MSDN.
    /// </summary>
    internal enum HChangeNotifyFlags
    {
        SHCNF_FLUSH = 0x1000,
    }
}
