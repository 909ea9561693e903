namespace InsMan.Cmn
{
    /// <summary>
    /// インストール製品の種類（数値はサーバーへ送る製品番号で、WebLiProductShapeの同じ製品と同じ番号）
    /// </summary>
    public enum ProductShape
    {
        /// <summary>
        /// 未設定
        /// </summary>
        Non = 0,

        /// <summary>
        /// A's
        /// </summary>
        As = 100,

        /// <summary>
        /// みつもりフレスティ
        /// </summary>
        Flesty = 101,

        /// <summary>
        /// 建もの燃費ナビ
        /// </summary>
        Nenpinavi = 102,

        /// <summary>
        /// リフォームシミュレーション
        /// </summary>
        Reform = 103,

        /// <summary>
        /// Asデザイナー
        /// </summary>
        Designer = 104,

        /// <summary>
        /// マイホームパレット
        /// </summary>
        MyHomePalette = 105,

        /// <summary>
        /// 図形データ
        /// </summary>
        ZuKei = 200,

        /// <summary>
        /// 部品データ
        /// </summary>
        Parts = 201,
    }
}
