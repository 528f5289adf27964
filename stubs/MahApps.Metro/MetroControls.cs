// スタンドイン: MahApps.Metro（レジストリで配布されていない外部ライブラリ）の代替。
// InsMan が使うメンバーだけを、WPF の標準コントロールの上に持つ。
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
	/// <summary>ページを載せる画面（タイトルバーとボタンの表示だけを持つ）</summary>
	public class MetroWindow : Window
	{
		/// <summary>
		/// In this stub these are plain properties with no effect on the window, unlike
		/// MahApps.Metro, where these settings change how it is drawn.
		/// </summary>
		public bool ShowTitleBar { get; set; } = true;
		public CharacterCasing TitleCharacterCasing { get; set; } = CharacterCasing.Upper;
		public bool ShowMinButton { get; set; } = true;
		public bool ShowMaxRestoreButton { get; set; } = true;
		public bool WindowTransitionsEnabled { get; set; } = true;
	}

	/// <summary>処理中を表すリング（IsActive の間だけ表示）</summary>
	public class ProgressRing : ProgressBar
	{
		public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
			nameof(IsActive), typeof(bool), typeof(ProgressRing),
			new PropertyMetadata(false, (d, e) => ((ProgressRing)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

		public ProgressRing()
		{
			IsIndeterminate = true;
			Visibility = Visibility.Collapsed;
		}

		public bool IsActive
		{
			get => (bool)GetValue(IsActiveProperty);
			set => SetValue(IsActiveProperty, value);
		}
	}

	/// <summary>進捗バー</summary>
	public class MetroProgressBar : ProgressBar
	{
	}
}
