using System.Collections.Generic;

namespace Gaffeine.Data.AppLanguages
{
    /// <summary>
    /// The languages the launcher knows, with their Windows locale ids.
    /// </summary>
    public static class AppLanguages
    {
        // Installer arguments get ToString(), the member name (for example "ko_KR"), for both
        // {{lang_id}} and {{lang}}; (int) gives the numeric id.
        /// <summary>
        /// Windows locale ids (LCID); the value is the decimal id.
        /// </summary>
        public enum LCID
        {
            ko_KR = 1042,
            en_US = 1033,
            ja_JP = 1041,
            zh_TW = 1028,
            zh_CN = 2052,
            de_DE = 1031,
            fr_FR = 1036,
            es_ES = 3082,
            pt_BR = 1046,
            ru_RU = 1049,
            th_TH = 1054
        }

        private static readonly AppLanguage[] _Languages =
        {
            new AppLanguage("ko-KR", LCID.ko_KR),
            new AppLanguage("en-US", LCID.en_US),
            new AppLanguage("ja-JP", LCID.ja_JP),
            new AppLanguage("zh-TW", LCID.zh_TW),
            new AppLanguage("zh-CN", LCID.zh_CN),
            new AppLanguage("de-DE", LCID.de_DE),
            new AppLanguage("fr-FR", LCID.fr_FR),
            new AppLanguage("es-ES", LCID.es_ES),
            new AppLanguage("pt-BR", LCID.pt_BR),
            new AppLanguage("ru-RU", LCID.ru_RU),
            new AppLanguage("th-TH", LCID.th_TH)
        };

        public static IEnumerable<AppLanguage> GetAllLanguages()
        {
            return _Languages;
        }
    }
}
