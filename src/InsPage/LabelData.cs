/*
 * Holds one text shown on screen and raises PropertyChanged on every set. A {Binding Text} on an
 * element that has this object as its DataContext therefore refreshes whenever Text changes.
 */
using System.ComponentModel;

namespace InsMan.InsPage
{
    /// <summary>
    /// 画面に表示する文字（{Binding Text}で表示）
    /// </summary>
    public class LabelData : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string text = string.Empty;

        public string Text
        {
            get { return text; }
            set
            {
                text = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }
    }
}
