namespace RenraVel.Services
{
    /// <summary>
    /// Wraps the platform file picker behind an interface.
    /// </summary>
    public interface IFilePickerService
    {
        /// <summary>
        /// Get file and returns its file path after successfully picking one.
        /// </summary>
        /// <param name="extension">If empty = pick all files.</param>
        /// <returns>Returns a full file path if success, null if fail.</returns>
        Task<string> PickFileAsync(string extension);
    }
}
