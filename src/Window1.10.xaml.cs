namespace ASM970.control.GUI.MainWindow
{
    using System;
    using System.Windows;
    using System.Windows.Controls;

    using ASM970.Lib.Common;
    using ASM970.Lib.Controller;
    using ASM970.Lib.WriteLog;
    using ASM970.control.GUI.FMPanel.FaceMatching;
    
    /// <summary>
    /// Window1.xaml の相互作用ロジック
    /// </summary>
    public partial class Window1 : Window, IDisposable
    {
    }
}
