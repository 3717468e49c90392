using System.Windows;

namespace DRAVEVIO.Robotics.RWAddinCreator
{
    /// <summary>
    /// The desktop program: it opens the application window.
    /// </summary>
    public partial class App : Application
    {
    }
}
