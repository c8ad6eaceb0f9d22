namespace FenvoVex.Services.Interfaces
{
    /// <summary>
    /// Adds a Destroy function which can be used to remove any event references
    /// Use this interface when a VM lives longer than a page
    /// </summary>
    public interface IDestructible
    {
        /// <summary>
        /// Call when page is being disposed to remove event references
        /// </summary>
        void Destroy();
    }
}
