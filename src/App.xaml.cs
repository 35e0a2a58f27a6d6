using System.Windows;

namespace 网站搜索
{
    public partial class App : Application
    {
    }
}
