/*
 * Shows CheckTreeSource nodes as a tree of check boxes bound to IsChecked and to the product text,
 * with Children as each level's items. After any click inside the tree, every parent's state is
 * worked out again from its children, from the bottom up. The clicked box's own value has already
 * gone down to its descendants through the IsChecked setter.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;

namespace InsMan.Ctrl
{
    /// <summary>
    /// チェックボックスのツリー（親のチェックは子の状態に従う）
    /// </summary>
    public class CheckTreeView : TreeView
    {
        public CheckTreeView()
        {
            //項目：InstallInfo.textを表示するチェックボックス
            var check = new FrameworkElementFactory(typeof(CheckBox));
            check.SetBinding(ToggleButton.IsCheckedProperty, new Binding(nameof(CheckTreeSource.IsChecked)));
            check.SetBinding(ContentControl.ContentProperty, new Binding("InstallInfo.text"));
            // HierarchicalDataTemplate reuses this check box for every level by following
            // Children; a node whose Children is null shows no items.
            ItemTemplate = new HierarchicalDataTemplate { VisualTree = check, ItemsSource = new Binding(nameof(CheckTreeSource.Children)) };

            //チェックを変えたら親の状態を更新
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler((s, e) => UpdateParentItemStatus()));
        }

        /// <summary>
        /// 親項目のチェック状態を子の状態から更新
        /// </summary>
        public void UpdateParentItemStatus()
        {
            if (ItemsSource != null)
            {
                foreach (CheckTreeSource item in ItemsSource)
                {
                    UpdateStatus(item);
                }
            }
        }

        private static bool? UpdateStatus(CheckTreeSource item)
        {
            if (item.Children != null && item.Children.Count > 0)
            {
                // Children are updated first, so each child's state is final before the parent
                // reads it. Example: children true, true, null give the distinct values {true,
                // null}, a count of 2, so the parent becomes null. Children true, true give
                // {true}, so the parent becomes true, and the setter pushes true to children that
                // already hold it.
                var states = item.Children.Select(UpdateStatus).Distinct().ToList();
                item.IsChecked = states.Count == 1 ? states[0] : null;
            }
            return item.IsChecked;
        }
    }
}
