/*
 * Represents one node of a check-box tree: the product it shows, its child nodes and a three-state
 * check. A definite true or false set on a node is pushed down to all its descendants before the
 * change is raised. Null marks a mixed node and is not pushed down; CheckTreeView works it out
 * from the children.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace InsMan.Ctrl
{
    /// <summary>
    /// チェック付きツリーの一項目
    /// </summary>
    public class CheckTreeSource : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private bool? isChecked = false;

        /// <summary>
        /// 項目のインストール情報
        /// </summary>
        public InstallProduct InstallInfo { get; set; }

        /// <summary>
        /// 子項目（末端はnull）
        /// </summary>
        public ObservableCollection<CheckTreeSource> Children { get; set; }

        /// <summary>
        /// チェック状態（子の状態が混在ならnull）
        /// </summary>
        public bool? IsChecked
        {
            get { return isChecked; }
            set
            {
                isChecked = value;
                //親のチェックは子へ反映
                if (value.HasValue && Children != null)
                {
                    foreach (var child in Children)
                    {
                        // Each child's setter pushes the value on to its own children, so one
                        // assignment reaches the whole subtree.
                        child.IsChecked = value;
                    }
                }
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsChecked)));
            }
        }
    }
}
