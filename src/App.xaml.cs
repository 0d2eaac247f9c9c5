using System.Windows;

namespace VALNEBEX
{
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application
    {
    }
}
