namespace Gaffeine.Data.Models
{
    /// <summary>
    /// A language package file of a game and the locale it is for.
    /// </summary>
    public class LanguagePackageFile
    {
        public string Locale { get; set; }

        public string FileName { get; set; }
    }
}
