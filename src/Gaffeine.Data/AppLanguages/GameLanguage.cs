namespace Gaffeine.Data.AppLanguages
{
    /// <summary>
    /// A language a game offers, with the code the game itself uses for it.
    /// </summary>
    public class GameLanguage : AppLanguage
    {
        public GameLanguage(AppLanguage language)
            : base(language.Code, language.LCID)
        {
        }

        public string AlternativeCode { get; set; }
    }
}
