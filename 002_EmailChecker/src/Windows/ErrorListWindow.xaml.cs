/*
 * Shows ErrorStruct entries in a localized column view owned by the main window, with Init binding
 * the entries as the view's items.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using EmailChecker.Models;
using Common;
namespace EmailChecker.Windows {
	/// <summary>
	/// Interaction logic for ErrorListWindow.xaml
	/// </summary>
	public partial class ErrorListWindow : Window {
		public ErrorListWindow() {
			this.InitializeComponent();
			// Owner and Icon come from Statics.mainWin, so that must be set before this window is
			// built.
			Owner = Statics.mainWin;
			Icon = Statics.mainWin.Icon;
			Title = Texts.Get("error_list");
			typeCol.Content = Texts.Get("error_type");
			timeCol.Content = Texts.Get("error_time");
			errorCol.Content = Texts.Get("error");
		}

		public void Init(List<ErrorStruct> list) {
			// The caller's list is bound directly as the items source.
			this.list.ItemsSource = list;
		}

		private void SortClick(object sender, RoutedEventArgs e) {

		}

		private void ColumnHeader_SizeChanged(object sender, SizeChangedEventArgs e) {
		}

		private void ColumnHeader_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e) {
		}
	}
}
