namespace Gaffeine.Data.Models
{
    /// <summary>
    /// What a delete entry names.
    /// </summary>
    public enum DeleteInfoType
    {
        File,
        Folder,
        Url
    }

    /// <summary>
    /// A file, folder or url the server asks the launcher to delete.
    /// </summary>
    public class DeleteInfo
    {
        public DeleteInfoType DeleteInfoType { get; set; }

        public string Path { get; set; }
    }
}
