/*
 * Token elevation kinds, numbered 1 to 3 as Windows reports them, plus None.
 */
namespace LormeMex.Configuration.Interop
{
    /// <summary>
    /// See MSDN.
    /// </summary>
    public enum TokenElevationType
    {
        None = 0,

        Default = 1,

        Full = 2,

        Limited = 3,
    }
}
