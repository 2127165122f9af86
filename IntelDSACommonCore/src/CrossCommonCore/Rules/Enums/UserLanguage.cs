namespace Intel.DSA.CrossCommonCore.Rules.Enums
{
    /// <summary>
    /// The cultures DSA is offered in; the name is the culture name with an underscore.
    /// </summary>
    public enum UserLanguage
    {
        en_US,
        de_DE,
        es_ES,
        fr_FR,
        it_IT,
        ja_JP,
        ko_KR,
        pl_PL,
        pt_BR,
        ru_RU,
        tr_TR,
        zh_CN,
        zh_TW
    }
}
