namespace Intel.DSA.Common.Rules.Enums
{
    /// <summary>
    /// The languages the product is translated to, in the order of LanguageSetting
    /// </summary>
    public enum UserLanguage
    {
        UnknownLanguage = 0,
        En,
        Fr,
        De,
        Es,
        Id,
        PtBr,
        Ja,
        Th,
        Vi,
        Ko,
        ZhCn,
        ZhTw
    }

    public enum SystemReportOutputType
    {
        WriteToDisk
    }
}
