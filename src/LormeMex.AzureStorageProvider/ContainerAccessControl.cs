namespace LormeMex.AzureStorageProvider
{
    /// <summary>
    /// Specifies public access to containers and blobs.
    /// </summary>
    public enum ContainerAccessControl
    {
        /// <summary>
        /// Specifies restricted access to containers and blobs.
        /// </summary>
        Private,

        /// <summary>
        /// Specifies full read access to containers and blobs.
        /// </summary>
        Public
    }
}
