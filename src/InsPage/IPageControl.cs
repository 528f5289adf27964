namespace InsMan.InsPage
{
    /// <summary>
    /// ページの共通設定
    /// </summary>
    public interface IPageControl
    {
        /// <summary>
        /// ネット接続の種類
        /// </summary>
        NetConnectionType NetConnectionType { get; set; }
    }
}
