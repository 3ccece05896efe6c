using System.Windows;
namespace MotorSkill {
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : Application {
	}
}
