using System.Windows.Controls;

namespace InsMan.Ctrl
{
    /// <summary>
    /// 画面共通のメインボタン
    /// </summary>
    public class MainButton : Button
    {
    }
}
