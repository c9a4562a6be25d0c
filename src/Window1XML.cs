/*
 * Connects an XMLServerInfo to the current MPU session. XMLServerSetup copies the MPU's address
 * and controller ID plus the user ID, builds the XML file paths, listens for database updates and
 * clears the camera structure lists. A database update forces a logout. XMLServerRecover points
 * the same object at a new MPU address when the connection has moved.
 */
namespace ASM970.control.GUI.MainWindow
{
    using System;
    using ASM970.Lib.XML;

    /// <summary> Window1 XML内容処理ヘルパー </summary>
    partial class Window1
    {
        #region XML関連処理

        /// <summary> XML関連準備処理 </summary>
        private void XMLServerSetup()
        {
            OutputLog.OutputLog("[CALL]XMLServerSetup", ASM970.Lib.WriteLog.LogLevel.Information);

            m_XMLs = new ASM970.Lib.XML.XMLServerInfo();
            m_XMLs.IpAddr = m_mpu.IPRemoteAddress;
            m_XMLs.PortNo = 9090;
            m_XMLs.UserID = UserID;
            m_XMLs.ControllerID = m_mpu.ControllerID;
            m_XMLs.makePathXMLFiles();
            m_XMLs.onDBupdate += new EventHandler(m_XMLs_onDBupdate);

            // Camera structure entries 1 to 64 inclusive are deleted, each with 0 as the second
            // argument.
            for (int cam = 1; cam <= 64; cam++)
            {
                m_XMLs.DeleteStructureList((int)ASM970.Lib.XML.XMLServerInfo.STRUCTURE_TYPE.CAMERA_STROCTURE, 0, cam);
            }
        }

        /// <summary> XML更新通知イベント </summary>
        /// <param name="sender"> イベントソースオブジェクト</param>
        /// <param name="e"> イベントパラメータ </param>
        private void m_XMLs_onDBupdate(object sender, EventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_XMLs_onDBupdate", ASM970.Lib.WriteLog.LogLevel.Information);
            // The registry flag is set to "1" before ForceLogout, and ForceLogout does nothing if
            // ls is already visible.
            this.setForceLoginFlgToRegistry("1");
            ForceLogout(ASM970.control.GUI.MainWindow.Properties.Resources.msg5064/*ライセンス数が変更されました*/);
        }

        /// <summary> XMLサーバ接続情報回復処理 </summary>
        private void XMLServerRecover()
        {
            // Nothing happens when m_XMLs is null or the address is unchanged, so the server info
            // is recovered only after an address change.
            if (m_XMLs != null && m_XMLs.IpAddr != m_mpu.IPRemoteAddress)
            {
                m_XMLs.IpAddr = m_mpu.IPRemoteAddress;
                m_XMLs.recoverServerInfo();
                m_XMLs.recoverPathXMLFiles();
            }
        }
        #endregion  // XML関連処理
    }
}
