/*
 * Single-instance guard: when another process with this one's name is running, it shuts this WPF
 * application down and returns true.
 */
using System.Diagnostics;
using System.Windows;

namespace Ixvirex
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {
        // 已有同名程序在執行時, 關閉這一個
        public static bool IsAppAlreadyRunning()
        {
            Process current = Process.GetCurrentProcess();
            if (Process.GetProcessesByName(current.ProcessName).Length > 1)
            {
                Current.Shutdown();
                return true;
            }
            return false;
        }
    }
}
