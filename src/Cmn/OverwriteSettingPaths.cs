namespace InsMan.Cmn
{
    /// <summary>
    /// 引継ぎ元（旧環境）のパス
    /// </summary>
    public class OverwriteSettingPaths
    {
        /// <summary>
        /// プレマジのフォルダ
        /// </summary>
        public string pmagic { get; set; }

        /// <summary>
        /// みつもりフレスティのアプリフォルダ
        /// </summary>
        public string flesty { get; set; }

        /// <summary>
        /// みつもりフレスティのシステムファイル
        /// </summary>
        public string flestySystemFile { get; set; }

        /// <summary>
        /// リフォームシミュレーションのフォルダ
        /// </summary>
        public string reform { get; set; }

        /// <summary>
        /// マイホームパレットのフォルダ
        /// </summary>
        public string myhomepalette { get; set; }

        /// <summary>
        /// AD1のパス
        /// </summary>
        public AD1Paths ad { get; set; }

        /// <summary>
        /// AD1の引継ぎ元パス
        /// </summary>
        public class AD1Paths
        {
            /// <summary>
            /// 環境設定データのフォルダ
            /// </summary>
            public string setting { get; set; }

            /// <summary>
            /// 案件データのフォルダ
            /// </summary>
            public string bukken { get; set; }

            /// <summary>
            /// 案件スキップデータのフォルダ
            /// </summary>
            public string bukkenSkip { get; set; }
        }
    }
}
