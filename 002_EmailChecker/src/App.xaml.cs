using System.Windows;
namespace EmailChecker {
	public partial class App : Application {
	}
}
