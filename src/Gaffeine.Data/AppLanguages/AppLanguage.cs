namespace Gaffeine.Data.AppLanguages
{
    /// <summary>
    /// A language: its code (for example "en-US") and its Windows locale id.
    /// </summary>
    public class AppLanguage
    {
        public AppLanguage(string code, AppLanguages.LCID lcid)
        {
            Code = code;
            LCID = lcid;
        }

        public string Code { get; }

        public AppLanguages.LCID LCID { get; }
    }
}
