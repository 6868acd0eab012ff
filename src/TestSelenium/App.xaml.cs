using System.Windows;

namespace TestSelenium {
    /// <summary>
    /// App
    /// </summary>
    public partial class App : Application {
    }
}
