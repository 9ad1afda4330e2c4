using System.Windows;

namespace ポータブルDVDプレイヤー動画作成;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{
}
