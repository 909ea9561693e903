namespace InsMan.Cmn
{
    /// <summary>
    /// 修復インストールの範囲
    /// </summary>
    public enum RepairMode
    {
        /// <summary>
        /// インストール済みのすべて
        /// </summary>
        All,

        /// <summary>
        /// プログラムのみ
        /// </summary>
        ProgramOnly,
    }
}
