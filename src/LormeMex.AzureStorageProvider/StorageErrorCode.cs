/*
 * Lists the storage failure categories a caller can tell apart, from None through BadGateway. As a
 * plain enum, its default value of zero is None.
 */
namespace LormeMex.AzureStorageProvider
{
    public enum StorageErrorCode
    {
        None,
        ServiceInternalError,
        ServiceTimeout,
        ServiceIntegrityCheckFailed,
        TransportError,
        ServiceBadResponse,
        ResourceNotFound,
        AccountNotFound,
        ContainerNotFound,
        BlobNotFound,
        AuthenticationFailure,
        AccessDenied,
        ResourceAlreadyExists,
        ContainerAlreadyExists,
        BlobAlreadyExists,
        BadRequest,
        ConditionFailed,
        BadGateway
    }
}
