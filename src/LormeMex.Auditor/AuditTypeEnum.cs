/*
 * Kind that each Audit subclass passes to its base constructor.
 */
namespace LormeMex.Auditor
{
    enum AuditTypeEnum
    {
        Unknown,
        FileDeleteAudit,
        FileAudit,
        ExtensionInitializeAudit,
        FileSizeAudit,
        ApplicationInitializeAudit
    }
}
