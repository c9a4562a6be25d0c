/*
 * Turns XML documents received for one unit into table rows and status lists, then hands them to
 * the panels and connected clients. The health readers pick Encoder, BackupRecorder and ASM970
 * elements; the encoder reader compares each status with EncoderHlsDataTable and fills a changed
 * list and an all list, which HealthStatus_NotifyHlsSts sends to every client in cc. The
 * createDataTable methods append rows to recorder, history and camera tables, the
 * SPanel_ExecuteUpdate methods pass a table to each panel on the UI thread, and the Notify methods
 * send it to clients. Errors are swallowed per element.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Forms.Integration;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using ASM970.control.GUI.LPanel;
using ASM970.control.GUI.CPanel;
using ASM970.control.GUI.SPanel;
using ASM970.control.GUI.IPanel;
using ASM970.control.GUI.ORPanel;
using ASM970.control.GUI.SRPanel;
using ASM970.control.GUI.ARPanel;
using ASM970.control.GUI.PBPanel;
using ASM970.control.GUI.RPanel;
using ASM970.control.GUI.FRPanel;
using ASM970.control.GUI.FMPanel.FaceMatching;

using ASM970.Lib.Common;
using ASM970.Lib.XML;
using ASM970.Lib.Alarm;
using ASM970.Lib.OpeLogSearch;
using ASM970.Lib.RemoteTransObject;
using ASM970.Lib.WriteLog;
using ASM970.Lib.ResolveHost;
using ASM970.Lib.EvApi;
using ASM970.Lib.ipropsapi;
using ASM970.Lib.OperationLog;
using ASM970.Lib.VIApi;
using ASM970.Lib.libimapi2;

using ASM970.control.GUI.WriteLog;

using System.Xml.Linq;
using System.IO;

using ASM970.Lib.Cu950;


namespace ASM970.control.GUI.MainWindow
{
	public partial class Window1 : Window
	{
		#region HealthStatusUpdate
        /// <summary>
        /// Reads the Encoder elements of one unit's document, compares each HealthStatus with the
        /// row in EncoderHlsDataTable for the same UnitID and IPA, stores the new value there, and
        /// records the status in the two dictionaries passed in. The dictionaries are added to, not
        /// cleared, so a caller reusing them across documents keeps earlier keys and their first
        /// values. The result is true even when the document cannot be parsed.
        /// </summary>
        private bool HealthStatusUpdate_Enc(
            short lUnitId, string xmlString,
            ref Dictionary<string, int> updateList_Enc,
            ref Dictionary<string, int> updateList_EncAll)
        {
            try
            {
                XElement root;
                // XElement.Parse throws on malformed or empty text, and the outer catch then
                // returns with nothing added to either dictionary or the table.
                root = XElement.Parse(xmlString);

                // Descendants finds Encoder elements at any depth, not only direct children of the
                // root, in document order.
                var list = from n in root.Descendants("Encoder")
                           select n;

                foreach (var encoder in list)
                {
                    // The check is made per element, so while m_XMLs is null or _fConnectMPU is
                    // false every element is passed over and both dictionaries stay as they were.
                    if (m_XMLs != null && _fConnectMPU)
                    {
                        try
                        {
                            // A missing IPA casts to null instead of throwing, so the element is
                            // still processed and the table filter then looks for an empty IPA.
                            string strIPA    = (string)encoder.Attribute("IPA");
                            // The explicit casts throw when Port or HealthStatus is missing or
                            // non-numeric, so the inner catch skips that element only.
                            int    intPort   = (int)encoder.Attribute("Port");
                            // HealthStatus can be any int; the code only compares values for
                            // equality and assumes no range.
                            int    intHlsSts = (int)encoder.Attribute("HealthStatus");
        
                            int    intHlsStsOld = 0;
        
                            DataRow[] foundRows;
                            // UnitID plus IPA identifies a row; single quotes in the address are
                            // doubled so the filter expression stays valid. Port is not part of
                            // the lookup.
                            foundRows = EncoderHlsDataTable.Select("UnitID = '" + lUnitId.ToString() + "' AND IPA = '" + (strIPA ?? "").Replace("'", "''") + "'");
                            if (foundRows.Length == 0)
                            {
                                try
                                {
                                    // If NewRow or Rows.Add throws, the empty catch leaves
                                    // intHlsStsOld at 0, so the status is then reported as changed
                                    // only if it is non-zero.
                                    DataRow addRow = EncoderHlsDataTable.NewRow();
                                    addRow["UnitID"] = lUnitId;
                                    addRow["IPA"] = strIPA;
                                    addRow["Port"] = intPort;
                                    addRow["HlsStatus"] = intHlsSts;
                                    EncoderHlsDataTable.Rows.Add(addRow);

                                    // Complement of the new status is used as the old value so the
                                    // inequality check below always fires, and a device seen for
                                    // the first time is always reported as changed.
                                    intHlsStsOld = ~intHlsSts;
                                }
                                catch (Exception)
                                {
				                }
                            }
                            else
                            {
                                foreach (DataRow row in foundRows)
                                {
                                    // Only the first matching row is compared and updated; the
                                    // break runs whether or not the status differs. An unparsable
                                    // stored status leaves the old value at zero.
                                    int.TryParse(row["HlsStatus"].ToString(), out intHlsStsOld);
                                    if (intHlsSts == intHlsStsOld)
                                    {
                                        break;
                                    }
                                    // Example: a stored status of 1 and a received 3 count as a
                                    // change and store 3, so a 3 in the next document counts as
                                    // unchanged.
                                    row["HlsStatus"] = intHlsSts;
                                    break;
                                }
                            }
                            foundRows = null;

                            string strKey = "";

                            // The key includes the port although the table lookup does not: two
                            // ports on one IPA share a table row but get separate keys, and a
                            // missing IPA gives a key such as ":80".
                            strKey = strIPA + ":" + intPort.ToString();
                            // updateList_Enc only receives changed statuses, and the first entry
                            // for a key wins when the same IPA:Port appears twice in one document.
                            if (intHlsSts != intHlsStsOld)
                            {
                                // A key already in updateList_Enc, from this document or from an
                                // earlier one when the caller reuses the dictionary, keeps its
                                // first status and the new one is dropped.
                                if (!updateList_Enc.ContainsKey(strKey))
                                {
                                    updateList_Enc.Add(strKey, intHlsSts);
                                    // The line is written only when the key is new to
                                    // updateList_Enc, so a repeated key in one document logs once.
                                    OutputLog.OutputLog("[CALL]HealthStatusUpdate_Enc Found Health Check Status Changed. Unit=" + lUnitId.ToString() + " IPAPort=" + strKey + " HlsSts=" + intHlsSts.ToString(), LogLevel.ERROR);
                                }
                            }
                            // updateList_EncAll receives every encoder read, changed or not, again
                            // keeping the first value per IPA:Port key.
                            if (!string.IsNullOrEmpty(strKey) && !updateList_EncAll.ContainsKey(strKey))
                            {
                                updateList_EncAll.Add(strKey, intHlsSts);
                            }
                        }
                        catch
                        {
                        }
                    }
                }
                list = null;
                root = null;
            }
            catch (Exception)
            {
				//swallow
            }

            return true;
		}
		/// <summary>
		/// Collects every BackupRecorder status into updateList_RecAll keyed "IPA:Port", with no
		/// change tracking or table update. Like the encoder version, it always returns true.
		/// </summary>
		private bool HealthStatusUpdate_BackRec(
            short lUnitId, string xmlString,
            ref Dictionary<string, int> updateList_RecAll)
		{
			try
			{
				XElement root;
				// A document that fails to parse ends the method here with updateList_RecAll
				// unchanged.
				root = XElement.Parse(xmlString);
				
				var list = 	from n in root.Descendants("BackupRecorder")
				select n;
				
		        foreach (var backupRecorder in list)
		        {
					// As in the encoder reader, nothing is collected while m_XMLs is null or
					// _fConnectMPU is false.
					if (m_XMLs != null && _fConnectMPU)
                    {
                        try
                        {
                            string strIPA    = (string)backupRecorder.Attribute("IPA");
                            // A missing or non-numeric Port or HealthStatus throws in the cast and
                            // skips only this element, so that recorder is left out of the list.
                            int    intPort   = (int)backupRecorder.Attribute("Port");
                            int    intHlsSts = (int)backupRecorder.Attribute("HealthStatus");
        
                            string strKey = "";
                            // Example: IPA "rec1" with Port 8080 gives the key "rec1:8080"; when
                            // two elements share a key, the first one's status is kept.
                            strKey = strIPA + ":" + intPort.ToString();
                            if (!string.IsNullOrEmpty(strKey) && !updateList_RecAll.ContainsKey(strKey))
                            {
                                updateList_RecAll.Add(strKey, intHlsSts);
                            }
                        }
                        catch
                        {
                        }
                    }
		        }
		        list = null;
		        root = null;
			}
            catch (Exception)
            {
				//swallow
			}
			
			return true;
		}

        /// <summary>
        /// Sends one notice per changed entry, but only for keys listed in _HlsIPAPortList. Cameras
        /// go first, then encoders, then recorders. A null list on any argument suppresses all
        /// three.
        /// </summary>
        private void HealthStatus_NotifyHlsSts(ref Dictionary<string, int> updateList_Cam, ref Dictionary<string, int> updateList_Enc, ref Dictionary<string, int> updateList_Rec)
        {
            // Besides the null-list case, the whole method is skipped while m_XMLs or
            // _HlsIPAPortList is null or _fConnectMPU is false.
            if (m_XMLs != null && _fConnectMPU && _HlsIPAPortList != null &&
                updateList_Cam != null && updateList_Enc != null && updateList_Rec != null)
            {
                // Contains compares the exact key text, so "host:80" in an update list does not
                // match "host:0080" in _HlsIPAPortList.
                foreach (string key in updateList_Cam.Keys)
                {
                    if (_HlsIPAPortList.Contains(key))
                    {
                        // Each matching key is a separate send to every client, so three changed
                        // devices mean three messages per client.
                        HealthStatus_NotifyHlsStsSend(key, updateList_Cam[key]);
                    }
                }
                foreach (string key in updateList_Enc.Keys)
                {
                    if (_HlsIPAPortList.Contains(key))
                    {
                        HealthStatus_NotifyHlsStsSend(key, updateList_Enc[key]);
                    }
                }
                foreach (string key in updateList_Rec.Keys)
                {
                    if (_HlsIPAPortList.Contains(key))
                    {
                        HealthStatus_NotifyHlsStsSend(key, updateList_Rec[key]);
                    }
                }
            }
        }
        /// <summary>
        /// Each connected client gets its own message object. A send failure on one client is
        /// ignored and does not stop the others.
        /// </summary>
        private void HealthStatus_NotifyHlsStsSend(string IPAPort, int iHlsStatus)
        {
            // Only the first CCNumber slots of cc are scanned, and a null slot is skipped.
            for (int i = 0; i < CCNumber; ++i)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj fmmsg;

                    // Both objects are created before the try, so setting the fields and sending
                    // share one catch, and a failure leaves the next client unaffected.
                    fmmsg = new ASM970.Lib.RemoteTransObject.EventObj();
                    fmmsg.HealthStatusNotice = new ASM970.Lib.RemoteTransObject.ClsHealthStatus();

                    try
                    {
                        fmmsg.EventNo = 0;
                        // The function number marks a single-device notice; the device is
                        // identified only by its IPA:Port text, with no unit ID.
                        fmmsg.FunctionNo = (short)ASM970.Lib.RemoteTransObject.ReceiveMessageFunNo.TRANS_HEALTH_STATUS_NOTICE_CAMENCREC;
                        fmmsg.HealthStatusNotice.IPAPort = IPAPort;
                        fmmsg.HealthStatusNotice.HlsState = iHlsStatus;

                        cc[i].sendmessage(fmmsg);
                    }
                    catch (Exception)
                    {
					}
                    fmmsg.HealthStatusNotice = null;
                    fmmsg = null;
                }
            }
        }

        /// <summary>
        /// Sends one message per client holding the whole recorder list. lUnitId is not used here.
        /// The list is rebuilt for each client, and clients are skipped when the list is empty.
        /// </summary>
        private void HealthStatus_NotifyHlsSts(short lUnitId, ref Dictionary<string, int> updateList_RecAll)
        {
            for (int i = 0; i < CCNumber; ++i)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj fmmsg;

                    fmmsg = new ASM970.Lib.RemoteTransObject.EventObj();
                    fmmsg.EventNo = 0;
                    fmmsg.FunctionNo = (short)ASM970.Lib.RemoteTransObject.ReceiveMessageFunNo.TRANS_HEALTH_STATUS_NOTICE_RECUNIT;
                    // Unlike the changed-status overload, every key of updateList_RecAll goes into
                    // the list, with no _HlsIPAPortList filter and no connection check.
                    fmmsg.HealthStatusNoticeList = new List<ASM970.Lib.RemoteTransObject.ClsHealthStatus>();
                    foreach (string key in updateList_RecAll.Keys)
                    {
                        try
                        {
                            ASM970.Lib.RemoteTransObject.ClsHealthStatus hlsSts = new ASM970.Lib.RemoteTransObject.ClsHealthStatus();
                            try
                            {
                                hlsSts.IPAPort = key;
                                hlsSts.HlsState = updateList_RecAll[key];

                                // The inner try wraps the indexer read and the Add; a failure
                                // drops only that one entry and the rest are still added.
                                fmmsg.HealthStatusNoticeList.Add(hlsSts);
                            }
                            catch (Exception)
                            {
					        }
                            hlsSts = null;
			            }
                        catch (Exception)
                        {
					    }
                    }
                    if (fmmsg.HealthStatusNoticeList.Count > 0)
                    {
                        try
                        {
                            // A failed send to one client is ignored, and the next client still
                            // gets its own freshly built list.
                            cc[i].sendmessage(fmmsg);
                        }
                        catch (Exception)
                        {
                        }
                    }
                    fmmsg.HealthStatusNoticeList.Clear();
                    fmmsg.HealthStatusNoticeList = null;
                    fmmsg = null;
                }
            }
        }

        /// <summary>
        /// Takes the Interval attribute of each ASM970 element into _hlsIntValINI, so with several
        /// elements the last valid one wins. A missing or non-numeric Interval leaves the previous
        /// value.
        /// </summary>
        private bool HealthIntervalUpdate(short lUnitId, string xmlString)
        {
            try
            {
                XElement root;
                root = XElement.Parse(xmlString);

                // Descendants finds ASM970 elements at any depth, so a nested element can also set
                // the interval.
                var list = from n in root.Descendants("ASM970")
                           select n;

                foreach (var asm970Element in list)
                {
                    // Nothing is read while m_XMLs is null or _fConnectMPU is false, so the
                    // interval then keeps its previous value.
                    if (m_XMLs != null && _fConnectMPU)
                    {
                        try
                        {
                            // Example: elements with Interval 30, then "x", then 60 leave
                            // _hlsIntValINI at 60; the "x" throws in the cast and is skipped.
                            _hlsIntValINI = (int)asm970Element.Attribute("Interval");
                        }
                        catch
                        {
                        }
                    }
                }
                list = null;
                root = null;
            }
            catch (Exception)
            {
                //swallow
            }

            return true;
        }

		#endregion
		
		/// <summary>
		/// Fills the backup, latest and history tables in that order. Each part swallows its own
		/// parse errors, so one bad document does not stop the other two.
		/// </summary>
		private void createDataTable(
             short lUnitId,
             string argBackupRecorder,
             string argLatestRecorder,
             string argRecorderHistory)
        {
            // None of the three tables is cleared first, so calling this again for the same unit
            // appends a second set of rows.
            createDataTable_BackupRecorder(
                lUnitId,
                argBackupRecorder
            );
            createDataTable_LatestRecorder(
                lUnitId,
                argLatestRecorder
            );
            createDataTable_RecorderHistory(
                lUnitId,
                argRecorderHistory
            );
        }
        /// <summary>
        /// Writes the captions as the header line, then one line per row, with CRLF endings. A
        /// field is quoted when it holds a quote, comma, CR or LF, or when it starts or ends with a
        /// space or tab. Embedded quotes are doubled, so a"b becomes "a""b". Write errors propagate
        /// to the caller.
        /// </summary>
        private void DataTable2CSV(DataTable dt, string filePath)
        {
            // The UTF-8 encoding from GetEncoding writes a byte order mark at the start of the
            // file.
            System.Text.Encoding enc = System.Text.Encoding.GetEncoding("utf-8");
            // false means an existing file at filePath is replaced rather than appended to.
            StreamWriter sw = new StreamWriter(filePath, false, enc);
            int columnCount = dt.Columns.Count;
            // lastColumn marks where the comma is left off; with no columns it is -1, so each line
            // is just CRLF.
            int lastColumn = columnCount - 1;
            // The header loop and the row loop apply the same quoting rule, so a caption and a
            // cell with equal text are written the same way.
            for (int i = 0; i < columnCount; i++)
            {
                string str = dt.Columns[i].Caption;

                // Example: a caption ' id' with a leading space is written wrapped in double
                // quotes so the space survives, while 'id' is written bare.
                if (str.IndexOf('"') > -1 ||
                    str.IndexOf(',') > -1 ||
                    str.IndexOf('\r') > -1 ||
                    str.IndexOf('\n') > -1 ||
                    str.StartsWith(" ") ||
                    str.StartsWith("\t") ||
                    str.EndsWith(" ") ||
                    str.EndsWith("\t"))
                {
                    // Doubling happens before wrapping, so the outer quotes added next are not
                    // doubled themselves.
                    if (str.IndexOf('"') > -1) // "はエンスケープ
                    {
                        str = str.Replace("\"", "\"\"");
                    }
                    str = "\"" + str + "\"";
                }

                sw.Write(str);

                // A comma follows every field but the last, so a three-column row is written as
                // a,b,c with no trailing comma.
                if (lastColumn > i)
                {
                    sw.Write(',');
                }
            }
            sw.Write("\r\n");
            foreach (DataRow dr in dt.Rows)
            {
                for (int i = 0; i < columnCount; i++)
                {
                    // A DBNull cell prints as an empty string through ToString and becomes an
                    // empty field; other values use their default ToString formatting.
                    string str = dr[i].ToString();

                    if (str.IndexOf('"') > -1 ||
                        str.IndexOf(',') > -1 ||
                        str.IndexOf('\r') > -1 ||
                        str.IndexOf('\n') > -1 ||
                        str.StartsWith(" ") ||
                        str.StartsWith("\t") ||
                        str.EndsWith(" ") ||
                        str.EndsWith("\t"))
                    {
                        if (str.IndexOf('"') > -1) // "はエンスケープ
                        {
                            str = str.Replace("\"", "\"\"");
                        }
                        str = "\"" + str + "\"";
                    }

                    sw.Write(str);

                    if (lastColumn > i)
                    {
                        sw.Write(',');
                    }
                }
                sw.Write("\r\n");
            }

            // Close flushes the buffered text to the file and releases it.
            sw.Close();
        }
        /// <summary>
        /// Overwrites path + fname with UTF-16 little-endian text that has no byte order mark. path
        /// must already end with a separator. Any I/O failure is ignored.
        /// </summary>
        private void writeLocalFile(string path, string fname, string WriteData)
        {
            try
            {
				System.Text.Encoding enc =
					new System.Text.UnicodeEncoding(false,false); //BOM無しでyencの文字コードを取得する
                // path and fname are joined by plain concatenation, so path 'out' with fname
                // 'a.txt' writes 'outa.txt' in the working directory.
                System.IO.StreamWriter writer =
					new System.IO.StreamWriter(path + fname,false,enc);

                writer.Write(WriteData);

                writer.Close();

	            enc = null;
            }
            catch (UnauthorizedAccessException)
            {
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The panels are WPF objects, so calls from other threads are marshalled synchronously to
        /// the UI thread. falm may be null and is skipped when it is.
        /// </summary>
        private void SPanel_ExecuteUpdateASR500CamID(DataTable dt)
        {
            // CheckAccess is true on the UI thread; both branches call the same setters in the
            // same order, so a change to one branch has to be made in the other.
            if (this.Dispatcher.CheckAccess())
            {
                Spanel.SetASR500CamID(dt);
                Rpanel.SetASR500CamID(dt);
                Ppanel.SetASR500CamID(dt);
                SRpanel.SetASR500CamID(dt);
                Lpanel.SetASR500CamID(dt);
                if(falm != null)
                {
                    falm.SetASR500CamID(dt);
                }
            }
            else
            {
                // The delegate captures dt, so the UI thread works on the same table instance the
                // caller passed.
                Action setup = delegate
                {
                    Spanel.SetASR500CamID(dt);
                    Rpanel.SetASR500CamID(dt);
                    Ppanel.SetASR500CamID(dt);
                    SRpanel.SetASR500CamID(dt);
                    Lpanel.SetASR500CamID(dt);
                    if (falm != null)
                    {
                        falm.SetASR500CamID(dt);
                    }
                };
                // Invoke blocks the calling thread until the UI thread has run every setter, so dt
                // has been handed to all panels when this returns.
                this.Dispatcher.Invoke(setup);
            }
        }
        /// <summary>
        /// The same DataTable instance is attached to the message for every client.
        /// </summary>
        private void NotifyASR500CamID(DataTable dt)
        {
            // A failed send to one client is ignored and the loop moves on to the next; a null
            // slot in cc is skipped.
            for (int i = 0; i < CCNumber; ++i)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj fmmsg;

                    fmmsg = new ASM970.Lib.RemoteTransObject.EventObj();

                    try
                    {
                        fmmsg.EventNo = 0;
                        fmmsg.FunctionNo = (short)ASM970.Lib.RemoteTransObject.ReceiveMessageFunNo.TRANS_ASR500CAM_NOTICE;
                        fmmsg.ASR500CamID = dt;

                        cc[i].sendmessage(fmmsg);
                    }
                    catch (Exception)
                    {
					}
                    // The table reference is dropped from the message after each send, whether the
                    // send succeeded or not.
                    fmmsg.ASR500CamID = null;
                    fmmsg = null;
                }
            }
        }
        /// <summary>
        /// Hands the camera table to every panel, on the UI thread when called from another thread;
        /// unlike the ASR500 version it also updates Cpanel, and falm is skipped when null.
        /// </summary>
        private void SPanel_ExecuteUpdateVISVRCamID(DataTable dt)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Spanel.SetVISVRCamID(dt);
                Rpanel.SetVISVRCamID(dt);
                Ppanel.SetVISVRCamID(dt);
                SRpanel.SetVISVRCamID(dt);
                Cpanel.SetVISVRCamID(dt);
                Lpanel.SetVISVRCamID(dt);
                if (falm != null)
                {
                    falm.SetVISVRCamID(dt);
                }
            }
            else
            {
                Action setup = delegate
                {
                    Spanel.SetVISVRCamID(dt);
                    Rpanel.SetVISVRCamID(dt);
                    Ppanel.SetVISVRCamID(dt);
                    SRpanel.SetVISVRCamID(dt);
                    Cpanel.SetVISVRCamID(dt);
                    Lpanel.SetVISVRCamID(dt);
                    if (falm != null)
                    {
                        falm.SetVISVRCamID(dt);
                    }
                };
                // Invoke waits until all setters have run before this method returns.
                this.Dispatcher.Invoke(setup);
            }
        }
        /// <summary>
        /// Sends the same table instance to each non-null client slot with the VISVR notice
        /// function number; a failed send is ignored and the next client is still tried.
        /// </summary>
        private void NotifyVISVRCamID(DataTable dt)
        {
            for (int i = 0; i < CCNumber; ++i)
            {
                if (cc[i] != null)
                {
                    ASM970.Lib.RemoteTransObject.EventObj fmmsg;

                    fmmsg = new ASM970.Lib.RemoteTransObject.EventObj();

                    try
                    {
                        fmmsg.EventNo = 0;
                        fmmsg.FunctionNo = (short)ASM970.Lib.RemoteTransObject.ReceiveMessageFunNo.TRANS_VISVRCAM_NOTICE;
                        fmmsg.VISVRCamID = dt;

                        cc[i].sendmessage(fmmsg);
                    }
                    catch (Exception)
                    {
					}
                    fmmsg.VISVRCamID = null;
                    fmmsg = null;
                }
            }
        }

        /// <summary>
        /// Hands the recorder history table to every panel and to ps, marshalling to the UI thread
        /// as the camera methods do; falm is updated between Ppanel and SRpanel and is skipped when
        /// null.
        /// </summary>
        private void SPanel_ExecuteUpdateHistory(DataTable dt)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Spanel.SetRecorderHistory(dt);
                Rpanel.SetRecorderHistory(dt);
                Ppanel.SetRecorderHistory(dt);
                if (falm != null)
                {
                    falm.SetRecorderHistory(dt);
                }
                SRpanel.SetRecorderHistory(dt);
                // ps has no null check, unlike falm, so it has to exist before history is pushed.
                ps.SetRecorderHistory(dt);
                Cpanel.SetRecorderHistory(dt);
                Lpanel.SetRecorderHistory(dt);
            }
            else
            {
                Action setup = delegate
                {
                    Spanel.SetRecorderHistory(dt);
                    Rpanel.SetRecorderHistory(dt);
                    Ppanel.SetRecorderHistory(dt);
                    if (falm != null)
                    {
                        falm.SetRecorderHistory(dt);
                    }
                    SRpanel.SetRecorderHistory(dt);
                    ps.SetRecorderHistory(dt);
                    Cpanel.SetRecorderHistory(dt);
                    Lpanel.SetRecorderHistory(dt);
                };
                this.Dispatcher.Invoke(setup);
            }
        }

        /// <summary>
        /// Appends one row per BackupRecorder to nowBackupRecorder. Existing rows are not cleared,
        /// and an element with a missing or non-numeric BackupID is skipped.
        /// </summary>
        private void createDataTable_BackupRecorder(
             short lUnitId,
             string argBackupRecorder)
        {
            try
            {
                XElement root;
                // A document that fails to parse adds no rows.
                root = XElement.Parse(argBackupRecorder);

                var list = from n in root.Descendants("BackupRecorder")
                           select n;
                // Each BackupRecorder element becomes its own row, so a document listing the same
                // BackupID twice adds two rows.
                foreach (var backupRecorder in list)
                {
                    try
                    {
                        DataRow addRow = nowBackupRecorder.NewRow();
                        addRow["UnitID"] = lUnitId;
                        // BackupID is the only value cast to int; Port, Username and Password are
                        // stored as the attribute text without parsing.
                        addRow["BackupID"] = (int)backupRecorder.Attribute("BackupID");
                        addRow["IPA"] = (string)backupRecorder.Attribute("IPA");
                        addRow["Port"] = (string)backupRecorder.Attribute("Port");
                        addRow["Username"] = (string)backupRecorder.Attribute("Username");
                        addRow["Password"] = (string)backupRecorder.Attribute("Password");

                        nowBackupRecorder.Rows.Add(addRow);

                        addRow = null;
                    }
                    catch (Exception)
                    {
					}
                }
                root = null;
                list = null;
            }
            catch (Exception)
            {
				//swallow
            }
        }
        /// <summary>
        /// When BackupID is absent or empty it is stored as 0, BackupIPA as NO_BACKUP_IPA, and
        /// BackupPort as "80".
        /// </summary>
        private void createDataTable_LatestRecorder(
             short lUnitId,
             string argLatestRecorder)
        {
            try
            {
                XElement root;
                root = XElement.Parse(argLatestRecorder);

                var list = from n in root.Descendants("MainRecorder")
                           select n;
                // One row is added per MainRecorder element, with no check for an existing row of
                // the same UnitID and LogicalID.
                foreach (var mainRecorder in list)
                {
                    try
                    {
                        DataRow addRow = nowLatestRecorder.NewRow();
                        addRow["UnitID"] = lUnitId;
                        // LogicalID and RedundantStatus have no default: a missing or non-numeric
                        // value throws and this MainRecorder element is not added.
                        addRow["LogicalID"] = (int)mainRecorder.Attribute("LogicalID");
                        addRow["RedundantStatus"] = (int)mainRecorder.Attribute("RedundantStatus");
                        addRow["MainIPA"] = (string)mainRecorder.Attribute("MainIPA");
                        addRow["MainPort"] = (string)mainRecorder.Attribute("MainPort");
                        // IsNullOrEmpty covers both an absent attribute and an empty one, so
                        // BackupID="" also takes the default.
                        if (string.IsNullOrEmpty((string)mainRecorder.Attribute("BackupID")))
                        {
                            addRow["BackupID"] = 0;
                        }
                        else
                        {
                            // A non-empty but non-numeric BackupID throws here and skips the whole
                            // element instead of falling back to 0.
                            addRow["BackupID"] = (int)mainRecorder.Attribute("BackupID");
                        }

                        if (string.IsNullOrEmpty((string)mainRecorder.Attribute("BackupIPA")))
                        {
                            addRow["BackupIPA"] = NO_BACKUP_IPA;
                        }
                        else
                        {
                            addRow["BackupIPA"] = (string)mainRecorder.Attribute("BackupIPA");
                        }
                        if (string.IsNullOrEmpty((string)mainRecorder.Attribute("BackupPort")))
                        {
                            // The default port is stored as the text "80", matching given ports,
                            // which are also stored as text.
                            addRow["BackupPort"] = "80";
                        }
                        else
                        {
                            addRow["BackupPort"] = (string)mainRecorder.Attribute("BackupPort");
                        }
                        nowLatestRecorder.Rows.Add(addRow);

                        addRow = null;
                    }
                    catch (Exception)
                    {
					}
                }
                root = null;
                list = null;
            }
            catch (Exception)
            {
				//swallow
            }
        }
        /// <summary>
        /// Appends one row per RecHistory element to nowRecorderHistory without clearing it.
        /// RecType and RecIDLID must be integers or the element is skipped; LinkedLID defaults to
        /// 0, the time bounds become digit-only numbers with fixed defaults for an empty value, and
        /// the main and backup connection fields default to the all-zero address text, port 80 and
        /// empty credentials. A document that fails to parse adds nothing.
        /// </summary>
        private void createDataTable_RecorderHistory(         
             short lUnitId,
             string argRecorderHistory)
        {
            try
            {
                XElement root;
                root = XElement.Parse(argRecorderHistory);

                var list = from n in root.Descendants("RecHistory")
                           select n;
                foreach (var recHistory in list)
                {
                    try
                    {
                        DataRow addRow = nowRecorderHistory.NewRow();
                        addRow["UnitID"] = lUnitId;
                        addRow["RecType"] = (int)recHistory.Attribute("RecType");
                        addRow["RecIDLID"] = (int)recHistory.Attribute("RecIDLID");
                        // LinkedLID follows the BackupID rule: absent or empty gives 0, while any
                        // other non-numeric text throws and skips the row.
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("LinkedLID")))
                        {
                            addRow["LinkedLID"] = 0;
                        }
                        else
                        {
                            addRow["LinkedLID"] = (int)recHistory.Attribute("LinkedLID");
                        }
  
                        // Dates become digits-only 64-bit numbers with separators removed; for
                        // example "2005/01/01 00:00:00" becomes 20050101000000. A value that fails
                        // to parse leaves the column unset rather than dropping the row.
                        Int64   iTime;
                        // The pattern removes every slash, colon and space wherever they appear;
                        // any other separator, such as a hyphen, stays in the text, TryParse then
                        // fails and the column is left unset.
                        Regex rgx = new Regex(@"[/: ]", RegexOptions.Singleline);

                        // The empty-start default goes through the same Replace and TryParse steps
                        // as a given value, so both are stored in one 14-digit form.
                        if( string.IsNullOrEmpty((string)recHistory.Attribute("StartTime")) )
                        {
                            // An empty StartTime means the range is open from 2005/01/01.
                            string defStartTime = "2005/01/01 00:00:00";
                            try
                            {
                                defStartTime = rgx.Replace(defStartTime, "");
                                if (Int64.TryParse(defStartTime, out iTime))
                                {
                                    addRow["StartTime"] = iTime;
                                }
                            }
                            catch (Exception)
                            {
                                addRow = null;
                                rgx = null;
                                continue;
                            }
                        }
                        else
                        {
                            string strStartTime = (string)recHistory.Attribute("StartTime");
                            try
                            {
                                strStartTime = rgx.Replace(strStartTime, "");
                                // A value with fewer fields still parses, for example a date with
                                // no time gives an 8-digit number, so values of mixed precision
                                // can end up in the same column.
                                if (Int64.TryParse(strStartTime, out iTime))
                                {
                                    addRow["StartTime"] = iTime;
                                }
                            }
                            catch (Exception)
                            {
                                addRow = null;
                                rgx = null;
                                continue;
                            }
                        }

                        // EndTime mirrors StartTime: an empty value takes a fixed default and a
                        // given one has its separators removed before parsing.
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("EndTime")))
                        {
                            // An empty EndTime means the range is open up to 2034/12/31 23:59:59.
                            string strEndTimeDef = "2034/12/31 23:59:59";
                            try
                            {
                                strEndTimeDef = rgx.Replace(strEndTimeDef, "");
                                if (Int64.TryParse(strEndTimeDef, out iTime))
                                {
                                    addRow["EndTime"] = iTime;
                                }
                            }
                            catch (Exception)
                            {
                                addRow = null;
                                rgx = null;
                                continue;
                            }
                        }
                        else
                        {
                            string strEndTime = (string)recHistory.Attribute("EndTime");
                            try
                            {
                                strEndTime = rgx.Replace(strEndTime, "");
                                if (Int64.TryParse(strEndTime, out iTime))
                                {
                                    addRow["EndTime"] = iTime;
                                }
                            }
                            catch (Exception)
                            {
                                addRow = null;
                                rgx = null;
                                continue;
                            }
                        }

                        if (string.IsNullOrEmpty((string)recHistory.Attribute("MainIPA")))
                        {
                            // An empty MainIPA is stored as a fixed all-zero address text rather
                            // than left unset.
                            addRow["MainIPA"] = "000.000.000.000";
                        }
                        else
                        {
                            addRow["MainIPA"] = (string)recHistory.Attribute("MainIPA");
                        }
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("MainPort")))
                        {
                            // The default 80 is a plain int, while a given port is stored after
                            // the Int16 cast.
                            addRow["MainPort"] = 80;
                        }
                        else
                        {
                            // A non-numeric port throws in the int cast, which skips the whole
                            // history row; a port above 32767 wraps in the Int16 cast.
                            addRow["MainPort"] = (Int16)(int)recHistory.Attribute("MainPort");
                        }
                        // Missing credentials become empty strings, never null, for both the main
                        // and backup sets.
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("MainUsername")))
                        {
                            addRow["MainUsername"] = "";
                        }
                        else
                        {
                            addRow["MainUsername"] = (string)recHistory.Attribute("MainUsername");
                        }
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("MainPassword")))
                        {
                            addRow["MainPassword"] = "";
                        }
                        else
                        {
                            addRow["MainPassword"] = (string)recHistory.Attribute("MainPassword");
                        }

                        if (string.IsNullOrEmpty((string)recHistory.Attribute("BackupIPA")))
                        {
                            addRow["BackupIPA"] = "000.000.000.000";
                        }
                        else
                        {
                            addRow["BackupIPA"] = (string)recHistory.Attribute("BackupIPA");
                        }
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("BackupPort")))
                        {
                            addRow["BackupPort"] = 80;
                        }
                        else
                        {
                            // Example: a BackupPort of 40000 passes the int cast and becomes
                            // -25536 in the Int16 cast; a non-numeric value throws and skips the
                            // row, as for MainPort.
                            addRow["BackupPort"] = (Int16)(int)recHistory.Attribute("BackupPort");
                        }
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("BackupUsername")))
                        {
                            addRow["BackupUsername"] = "";
                        }
                        else
                        {
                            addRow["BackupUsername"] = (string)recHistory.Attribute("BackupUsername");
                        }
                        if (string.IsNullOrEmpty((string)recHistory.Attribute("BackupPassword")))
                        {
                            addRow["BackupPassword"] = "";
                        }
                        else
                        {
                            addRow["BackupPassword"] = (string)recHistory.Attribute("BackupPassword");
                        }

                        // Only elements that reach this line are added; every continue and every
                        // exception above leaves nothing behind for the element.
                        nowRecorderHistory.Rows.Add(addRow);

                        addRow = null;
                        rgx = null;
                    }
                    catch (Exception)
                    {
					}
                }
                root = null;
                list = null;
            }
            catch (Exception)
            {
				//swallow
            }
        }
        /// <summary>
        /// Adds one row per VideoChnl element, taking IPA from the parent element. When the host
        /// name resolves, the resolved address replaces IPA; otherwise the raw value is kept and an
        /// error is logged.
        /// </summary>
        private void createASR500CameraDataTable(
             short lUnitId,
             string argRecorder)
        {
            try
            {
                XElement root;
                root = XElement.Parse(argRecorder);

                // VideoChnl elements are found at any depth, and each one's direct parent supplies
                // IPA, so the nesting decides which element's address is used.
                var list = from n in root.Descendants("VideoChnl")
                           select n;
                foreach (var videoChnl in list)
                {
                    try
                    {
                        DataRow addRow = nowASR500Recorder.NewRow();
                        addRow["UnitID"] = lUnitId;
                        addRow["Chnl"] = (int)videoChnl.Attribute("Chnl");
                        // Chnl must be an integer or the channel is skipped; ASR500CamID and
                        // CameraLID are stored as text without parsing.
                        addRow["ASR500CamID"] = (string)videoChnl.Attribute("ASR500CamID");
                        // IPA is read from the parent element, so all channels under one recorder
                        // share its address; it is replaced below when the name resolves.
                        addRow["IPA"] = (string)videoChnl.Parent.Attribute("IPA");
                        addRow["ASCCamLID"] = (string)videoChnl.Attribute("CameraLID");

                        string strIPA = "";
                        // A new resolver runs for each channel, so a recorder with several
                        // channels is resolved once per channel, each call using
                        // TIMER_RESOLVEHOST_VAL.
                        ClsResolveHostName resolver = new ClsResolveHostName();
                        if (!resolver.ResolveHostName(
                                (string)videoChnl.Parent.Attribute("IPA"),
                                TIMER_RESOLVEHOST_VAL,
                                ref strIPA))
                    	{
                    		OutputLog.OutputLog("ASR500: Window1: createASR500CameraDataTable ResolveHostName: Error:" + false, LogLevel.ERROR);
                    		
                    		//IPAドメインの変換に失敗
                    	} else {
                    		addRow["IPA"] = strIPA;
                    	}
                                               
                        // The row is added whether or not resolution succeeded; only the IPA value
                        // differs.
                        nowASR500Recorder.Rows.Add(addRow);

                        addRow = null;
                    }
                    catch (Exception)
                    {
					}
                }
                root = null;
                list = null;
            }
            catch (Exception)
            {
				//swallow
            }
        }
        /// <summary>
        /// Like the ASR500 table, except VISVRCamID and CameraLID are parsed as integers, so a
        /// non-numeric value skips that channel.
        /// </summary>
        private void createVISVRCameraDataTable(
             short lUnitId,
             string argRecorder)
        {
            try
            {
                XElement root;
                root = XElement.Parse(argRecorder);

                var list = from n in root.Descendants("VideoChnl")
                           select n;
                foreach (var videoChnl in list)
                {
                    try
                    {
                        DataRow addRow = nowVISVRRecorder.NewRow();
                        addRow["UnitID"] = lUnitId;
                        addRow["Chnl"] = (int)videoChnl.Attribute("Chnl");
                        addRow["VISVRCamID"] = (int)videoChnl.Attribute("VISVRCamID");
                        addRow["IPA"] = (string)videoChnl.Parent.Attribute("IPA");
                        addRow["ASCCamLID"] = (int)videoChnl.Attribute("CameraLID");

                        string strIPA = "";
                        ClsResolveHostName resolver = new ClsResolveHostName();
                        if (!resolver.ResolveHostName(
                                (string)videoChnl.Parent.Attribute("IPA"),
                                TIMER_RESOLVEHOST_VAL,
                                ref strIPA))
                    	{
                    		OutputLog.OutputLog("VISVR: Window1: createVISVRCameraDataTable ResolveHostName: Error:" + false, LogLevel.ERROR);
                    		
                    		//IPAドメインの変換に失敗
                    	} else {
                    		addRow["IPA"] = strIPA;
                    	}
                                               
                        // The row is added even when resolution fails, so each channel with
                        // integer Chnl, VISVRCamID and CameraLID appears once.
                        nowVISVRRecorder.Rows.Add(addRow);

                        addRow = null;
                    }
                    catch (Exception)
                    {
					}
                }
                root = null;
                list = null;
            }
            catch (Exception)
            {
				//swallow
            }
        }

        /// <summary>
        /// Any unhandled UI exception is fatal: it is logged, both helper processes are killed, the
        /// window is disposed, and the process exits with code -1.
        /// </summary>
        private void Dispatcher_UnhandledException(object sender,
                                System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // Only the exception message is logged, without the stack trace or exception type.
            OutputLog.OutputLog("[EVENT][Error]Dispatcher_UnhandledException:[Message:" + e.Exception.Message + "]", LogLevel.ERROR);

            // GetFileNameWithoutExtension reduces each configured executable path to the bare name
            // passed to opeKillProcess.
            opeKillProcess(System.IO.Path.GetFileNameWithoutExtension(STR_ASM970MONITOR));

            opeKillProcess(System.IO.Path.GetFileNameWithoutExtension(StrNdImageConveter));

            Dispose();
            // Environment.Exit ends the process inside the handler, so the dispatcher never
            // resumes after the exception and e.Handled is left unset.
            System.Environment.Exit(-1);
        }
	}
}
