namespace Gaffeine.Data.Models
{
    /// <summary>
    /// The kinds of XML game information kept in GameInfo.MapInfo and MapAttribute.
    /// </summary>
    public enum GameInfoKind
    {
        GamePostPage,
        LanguageArgumentInfo,
        LanguagePakInfo,
        LevelUpdateInfo,
        MailTemplate
    }
}
