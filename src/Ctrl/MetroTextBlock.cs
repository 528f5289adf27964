using System.Windows.Controls;

namespace InsMan.Ctrl
{
    /// <summary>
    /// 画面共通のテキスト
    /// </summary>
    public class MetroTextBlock : TextBlock
    {
    }
}
