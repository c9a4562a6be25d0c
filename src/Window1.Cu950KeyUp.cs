/*
 * Handles key-up events from the m_cu950 remote and turns them into MPU calls. Zoom and focus keys
 * send one fixed CameraControl call, and the show-toggle key sends a CamSwitch call. Each call
 * runs through the window's Dispatcher, so it executes on the UI thread while the event's thread
 * waits.
 */
namespace ASM970.control.GUI.MainWindow
{

    using System;
    using System.Windows.Threading;

    /// <summary>Window1 CU950リモコン処理ヘルパー</summary>
    partial class Window1
    {
        #region CU950リモコン処理

        /// <summary>[EVENT]m_cu950 KeyUpEX Event</summary>
        /// <param name="sender">[---]Event source object</param>
        /// <param name="e">[---]Cu950KeyEventArgs</param>
        private void m_cu950_KeyUpEX(object sender, ASM970.Lib.Cu950.Cu950KeyEventArgs e)
        {
            OutputLog.OutputLog("[EVENT]m_cu950_KeyUpEX", ASM970.Lib.WriteLog.LogLevel.Information);

            // Codes with no case here are logged on entry and otherwise ignored.
            switch (e.Code)
            {
                // Both zoom directions share one call, and focus near/far share another, so the
                // key that was released does not change the values sent.
                case ASM970.Lib.Cu950.Cu950Function.ZoomWide:
                case ASM970.Lib.Cu950.Cu950Function.ZoomTelephoto:

                    Action camera_action_zoom = () =>
                    {
                        m_mpu.CameraControl(0, 0, 0, 0, 1000, 0);
                    };

                    // Dispatcher.Invoke is synchronous, so the log line below is written only
                    // after CameraControl has returned.
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, camera_action_zoom);

                    OutputLog.OutputLog(string.Format("[MPU_CALL]CameraControl [CType:{0}][tilt:{1}][pan:{2}][focus:{3}][zoom:{4}][iris:{5}]", 0, 0, 0, 0, 1000, 0), ASM970.Lib.WriteLog.LogLevel.Information);
                    break;
                case ASM970.Lib.Cu950.Cu950Function.FocalNear:
                case ASM970.Lib.Cu950.Cu950Function.FocalFar:

                    Action camera_action_focus = () =>
                    {
                        m_mpu.CameraControl(0, 0, 0, 1000, 1000, 0);
                    };

                    this.Dispatcher.Invoke(DispatcherPriority.Normal, camera_action_focus);

                    OutputLog.OutputLog(string.Format("[MPU_CALL]CameraControl [CType:{0}][tilt:{1}][pan:{2}][focus:{3}][zoom:{4}][iris:{5}]", 0, 0, 0, 1000, 1000, 0), ASM970.Lib.WriteLog.LogLevel.Information);
                    break;

                case ASM970.Lib.Cu950.Cu950Function.ShowToggle:

                    // The values are captured by the lambda. Unlike the zoom and focus cases, the
                    // log line is written inside the action, so it also runs on the UI thread.
                    int contType = 1;
                    bool contCode = false;

                    Action cam_switch = () =>
                    {
                        m_mpu.CamSwitch(contType, contCode);
                        OutputLog.OutputLog(string.Format("[MPU_CALL]CamSwitch({0},{1})", contType, contCode), ASM970.Lib.WriteLog.LogLevel.Information);
                    };
                    this.Dispatcher.Invoke(DispatcherPriority.Normal, cam_switch);

                    break;
            }
            e = null;
        }

        #endregion //CU950リモコン処理
    }
}
