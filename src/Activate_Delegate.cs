namespace ASM970.control.GUI.MainWindow 
{
    /// <summary>
    /// アプリケーションアクティベートデリゲート
    /// </summary>
    internal delegate void Activate_Delegate();
}
