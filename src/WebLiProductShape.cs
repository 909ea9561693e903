/// <summary>
/// Web_Li製品ごとに違いがある部分をこのenumにまとめます
/// </summary>
namespace InsMan
{
    /// <summary>
    /// Values are explicit and skip from 15 to 100, so each member keeps a fixed number; an int
    /// cast or stored value maps only through these numbers. Non is 0, the default of an unset
    /// field, so an uninitialized shape reads as Non. Reordering members is harmless, but
    /// renumbering or reusing a number changes what existing stored values mean. New products
    /// should take an unused number rather than the next position. Trial editions are separate
    /// members, so code that treats a product and its trial alike must list both values.
    /// </summary>
    public enum WebLiProductShape
    {
        /// <summary>
        /// プロダクトシェイプ未記載
        /// </summary>
        Non = 0,

        /// <summary>
        /// GOLDENRIVER土木
        /// </summary>
        GOLDENRIVER土木 = 1,

        /// <summary>
        /// MADRICAD1
        /// </summary>
        MADRICAD1 = 2,

        /// <summary>
        /// MADRICAD1体験版
        /// </summary>
        MADRICAD1体験版 = 3,

        /// <summary>
        /// マドリックエコナビ
        /// </summary>
        MadricEcoNavi = 4,

        /// <summary>
        /// マドリックエコナビ体験版
        /// </summary>
        MadricEcoNavi体験版 = 5,

        /// <summary>
        /// PRESENMAGIC
        /// </summary>
        PRESENMAGIC = 6,

        /// <summary>
        /// calrinor太陽光パネル配置
        /// </summary>
        calrinor太陽光パネル配置 = 7,


        /// <summary>
        /// calrinor製品
        /// </summary>
        calrinor製品 = 8,

        /// <summary>
        /// Revo
        /// </summary>
        Revo = 9,

        /// <summary>
        /// DiffX
        /// </summary>
        DiffX = 10,

        /// <summary>
        /// 非住宅モデル建物法申請支援ツール
        /// </summary>
        非住宅モデル建物法申請支援ツール = 11,

        /// <summary>
        /// ACSYS
        /// </summary>
        ACSYS = 12,

        /// <summary>
        /// ACSYSマルチパース
        /// </summary>
        ACSYSマルチパース = 13,

        /// <summary>
        /// ACSYSLCC
        /// </summary>
        ACSYSLCC = 14,

        /// <summary>
        /// 非住宅モデル建物法申請支援ツール体験版
        /// </summary>
        非住宅モデル建物法申請支援ツール体験版 = 15,


        /// <summary>
        /// MADRICAs
        /// </summary>
        MADRICAs = 100,

        /// <summary>
        /// みつもりフレスティ
        /// </summary>
        みつもりフレスティ = 101,

        /// <summary>
        /// 建もの燃費ナビ
        /// </summary>
        建もの燃費ナビ = 102,

        /// <summary>
        /// ReformSimulation
        /// </summary>
        ReformSimulation = 103,

        /// <summary>
        /// Asデザイナー
        /// </summary>
        Asデザイナー = 104,

        /// <summary>
        /// AsマイホームパレットOEM版
        /// </summary>
        マイホームパレット = 105,

        /// <summary>
        /// MADRICAs体験版
        /// </summary>
        MADRICAs体験版 = 106,

        /// <summary>
        /// 建もの燃費ナビ体験版
        /// </summary>
        建もの燃費ナビ体験版 = 107,

        /// <summary>
        /// Aｓ-ＶＲ
        /// </summary>
        AsVR = 108
    }
}
