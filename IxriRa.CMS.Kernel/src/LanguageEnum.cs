namespace IxriRa.CMS.Kernel.Common
{
    /// <summary>
    /// 「CardSystem」所有輸出訊息內容的語系總管理，請參照 LanguageEnum 定義的語系代碼
    /// </summary>
    public enum LanguageEnum
    {
        /// <summary>
        /// The numeric codes 0 to 2 identify the languages, so existing values must not be
        /// renumbered.
        /// </summary>
        zh_TW = (0),
        zh_CN = (1),
        en = (2),
        /// <summary>
        /// 伺服器的語系 (設定 SystemLanguage)，CurrentSession.GetLanguage(LanguageEnum.Server) 使用
        /// </summary>
        Server = (3),
    }
}
