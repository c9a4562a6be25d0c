using ASM970.Lib.RemoteTransObject;


namespace ASM970.control.GUI.MainWindow {   
	/// <summary>
	/// リモート通話応答コントロール
	/// </summary>
	public delegate void MyConProcRecvHandler(EventObj eventMsg);
}
