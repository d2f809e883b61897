namespace Gaffeine.Data.Models
{
    /// <summary>
    /// The selected language's package file and the other languages' files to skip.
    /// </summary>
    public class LanguagePackageUpdateFiles
    {
        public LanguagePackageFile IncludingFile { get; set; }

        public LanguagePackageFiles ExcludingFiles { get; } = new LanguagePackageFiles();
    }
}
