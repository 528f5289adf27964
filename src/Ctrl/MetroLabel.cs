using System.Windows.Controls;

namespace InsMan.Ctrl
{
    /// <summary>
    /// 画面共通のラベル
    /// </summary>
    public class MetroLabel : Label
    {
    }
}
