using System.Windows;

namespace CustomControlExample
{
    public partial class App : Application
    {
    }
}
