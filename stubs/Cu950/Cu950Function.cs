// Stand-in for the CU950 operator keyboard and its driver: the function codes of its keys.

namespace ASM970.Lib.Cu950
{
    /// <summary>
    /// CU950 のキー機能コード。cuXX は値 0xXX、cuFXX（機能キー面）は値 0xFXX。
    /// もう一組の名前（ZoomWide など）は、同じキーを指すものが同じ値を持つ（キー1つに値1つ）。
    /// </summary>
    public enum Cu950Function
    {
        #region キーコード
        /// <summary>CAM NEXT キー</summary>
        cu07_KEY_CAM_NEXT = 0x07,
        /// <summary>CAM PRE キー</summary>
        cu08_KEY_CAM_PRE = 0x08,
        /// <summary>CAM UPDOWN キー</summary>
        cu09_KEY_CAM_UPDOWN = 0x09,
        /// <summary>CAM DOWNUP キー</summary>
        cu0A_KEY_CAM_DOWNUP = 0x0A,
        /// <summary>CAM MODE キー</summary>
        cu0C_KEY_CAM_MODE = 0x0C,
        /// <summary>CAM RESET キー</summary>
        cu0D_KEY_CAM_RESET = 0x0D,
        /// <summary>PRESET NO MOVE キー</summary>
        cu0E_KEY_PRESET_NO_MOVE = 0x0E,
        /// <summary>PRESET FP キー</summary>
        cu0F_KEY_PRESET_FP = 0x0F,
        /// <summary>LDM 10 キー</summary>
        cu10_KEY_LDM_10 = 0x10,
        /// <summary>LDM 11 キー</summary>
        cu11_KEY_LDM_11 = 0x11,
        /// <summary>LDM 13 キー</summary>
        cu13_KEY_LDM_13 = 0x13,
        /// <summary>AREA B キー</summary>
        cu14_KEY_AREA_B = 0x14,
        /// <summary>NEXT キー</summary>
        cu15_KEY_NEXT = 0x15,
        /// <summary>PRE キー</summary>
        cu16_KEY_PRE = 0x16,
        /// <summary>QUAD キー</summary>
        cu17_KEY_QUAD = 0x17,
        /// <summary>LDM 18 キー</summary>
        cu18_KEY_LDM_18 = 0x18,
        /// <summary>LIVE 4DIVUP キー</summary>
        cu19_KEY_LIVE_4DIVUP = 0x19,
        /// <summary>DEFAULT DISP キー</summary>
        cu1A_KEY_DEFAULT_DISP = 0x1A,
        /// <summary>AREA A キー</summary>
        cu1b_KEY_AREA_A = 0x1B,
        /// <summary>HOLD キー</summary>
        cu1c_KEY_HOLD = 0x1C,
        /// <summary>LDM 1D キー</summary>
        cu1D_KEY_LDM_1D = 0x1D,
        /// <summary>OFFSET キー</summary>
        cu1e_KEY_OFFSET = 0x1E,
        /// <summary>BLACK NEW キー</summary>
        cu1f_KEY_BLACK_NEW = 0x1F,
        /// <summary>LIVEDN キー</summary>
        cu20_KEY_LIVEDN = 0x20,
        /// <summary>B W キー</summary>
        cu21_KEY_B_W = 0x21,
        /// <summary>LDM 22 キー</summary>
        cu22_KEY_LDM_22 = 0x22,
        /// <summary>LDM 23 キー</summary>
        cu23_KEY_LDM_23 = 0x23,
        /// <summary>LIVEUP キー</summary>
        cu24_KEY_LIVEUP = 0x24,
        /// <summary>LDM 25 キー</summary>
        cu25_KEY_LDM_25 = 0x25,
        /// <summary>UNIT SCROLLUP 4600 キー</summary>
        cu26_KEY_UNIT_SCROLLUP_4600 = 0x26,
        /// <summary>UNIT SCROLLDN 4600 キー</summary>
        cu27_KEY_UNIT_SCROLLDN_4600 = 0x27,
        /// <summary>MEMORIAL REC キー</summary>
        cu28_KEY_MEMORIAL_REC = 0x28,
        /// <summary>CDR OTHER SELECT キー</summary>
        cu29_KEY_CDR_OTHER_SELECT = 0x29,
        /// <summary>CDR SELF SELECT キー</summary>
        cu2A_KEY_CDR_SELF_SELECT = 0x2A,
        /// <summary>SEQ IN キー</summary>
        cu2B_KEY_SEQ_IN = 0x2B,
        /// <summary>SEQ NEXT キー</summary>
        cu2C_KEY_SEQ_NEXT = 0x2C,
        /// <summary>SEQ PRE キー</summary>
        cu2D_KEY_SEQ_PRE = 0x2D,
        /// <summary>SEQ STOP キー</summary>
        cu2E_KEY_SEQ_STOP = 0x2E,
        /// <summary>SEQ AUTOGVL キー</summary>
        cu2F_KEY_SEQ_AUTOGVL = 0x2F,
        /// <summary>SEQ AUTO キー</summary>
        cu30_KEY_SEQ_AUTO = 0x30,
        /// <summary>SEQ MAN キー</summary>
        cu31_KEY_SEQ_MAN = 0x31,
        /// <summary>MON SELECT キー</summary>
        cu3A_KEY_MON_SELECT = 0x3A,
        /// <summary>PRESET CAMREC キー</summary>
        cu3b_KEY_PRESET_CAMREC = 0x3B,
        /// <summary>REMOTE OUT SELECT1 キー</summary>
        cu3c_KEY_REMOTE_OUT_SELECT1 = 0x3C,
        /// <summary>CAM SELECT キー</summary>
        cu3D_KEY_CAM_SELECT = 0x3D,
        /// <summary>LDM DVRAREA A キー</summary>
        cu3E_KEY_LDM_DVRAREA_A = 0x3E,
        /// <summary>FS ON キー</summary>
        cu46_KEY_FS_ON = 0x46,
        /// <summary>FS OFF キー</summary>
        cu47_KEY_FS_OFF = 0x47,
        /// <summary>MUTE CLEAR キー</summary>
        cu48_KEY_MUTE_CLEAR = 0x48,
        /// <summary>ARC START キー</summary>
        cu49_KEY_ARC_START = 0x49,
        /// <summary>ARC STOP キー</summary>
        cu4A_KEY_ARC_STOP = 0x4A,
        /// <summary>DVR ZOOM キー</summary>
        cu4b_KEY_DVR_ZOOM = 0x4B,
        /// <summary>PB SPEED CNTRL1 キー</summary>
        cu55_KEY_PB_SPEED_CNTRL1 = 0x55,
        /// <summary>PB SPEED CNTRL2 キー</summary>
        cu56_KEY_PB_SPEED_CNTRL2 = 0x56,
        /// <summary>PB SPEED CNTRL3 キー</summary>
        cu57_KEY_PB_SPEED_CNTRL3 = 0x57,
        /// <summary>PB SPEED CNTRL4 キー</summary>
        cu58_KEY_PB_SPEED_CNTRL4 = 0x58,
        /// <summary>PB SPEED CNTRL5 キー</summary>
        cu59_KEY_PB_SPEED_CNTRL5 = 0x59,
        /// <summary>PB SPEED CNTRL6 キー</summary>
        cu5a_KEY_PB_SPEED_CNTRL6 = 0x5A,
        /// <summary>PB SPEED CNTRL7 キー</summary>
        cu5b_KEY_PB_SPEED_CNTRL7 = 0x5B,
        /// <summary>PB SPEED CNTRL8 キー</summary>
        cu5c_KEY_PB_SPEED_CNTRL8 = 0x5C,
        /// <summary>PB SPEED CNTRL9 キー</summary>
        cu5d_KEY_PB_SPEED_CNTRL9 = 0x5D,
        /// <summary>PB SPEED CNTRL10 キー</summary>
        cu5e_KEY_PB_SPEED_CNTRL10 = 0x5E,
        /// <summary>REC SW キー</summary>
        cu5f_KEY_REC_SW = 0x5F,
        /// <summary>OSD DTTM ON キー</summary>
        cu60_KEY_OSD_DTTM_ON = 0x60,
        /// <summary>OSD DTTM OFF キー</summary>
        cu61_KEY_OSD_DTTM_OFF = 0x61,
        /// <summary>OSD CAM ON キー</summary>
        cu62_KEY_OSD_CAM_ON = 0x62,
        /// <summary>OSD CAM OFF キー</summary>
        cu63_KEY_OSD_CAM_OFF = 0x63,
        /// <summary>OSD GEN ON キー</summary>
        cu64_KEY_OSD_GEN_ON = 0x64,
        /// <summary>OSD GEN OFF キー</summary>
        cu65_KEY_OSD_GEN_OFF = 0x65,
        /// <summary>OSD MON ON キー</summary>
        cu66_KEY_OSD_MON_ON = 0x66,
        /// <summary>OSD MON OFF キー</summary>
        cu67_KEY_OSD_MON_OFF = 0x67,
        /// <summary>TELEMSG キー</summary>
        cu68_KEY_TELEMSG = 0x68,
        /// <summary>ALLSCREEN キー</summary>
        cu69_KEY_ALLSCREEN = 0x69,
        /// <summary>UP UP IRS キー</summary>
        cuF12_KEY_UP_UP_IRS = 0xF12,
        /// <summary>DN UP IRS キー</summary>
        cuF13_KEY_DN_UP_IRS = 0xF13,
        /// <summary>IRS OVERRIDE キー</summary>
        cuF15_KEY_IRS_OVERRIDE = 0xF15,
        /// <summary>IRS CLOSE キー</summary>
        cuF16_KEY_IRS_CLOSE = 0xF16,
        /// <summary>LIVE 4DIVUP キー</summary>
        cuF19_KEY_LIVE_4DIVUP = 0xF19,
        /// <summary>LIVEDN キー</summary>
        cuF20_KEY_LIVEDN = 0xF20,
        /// <summary>LIVEUP キー</summary>
        cuF24_KEY_LIVEUP = 0xF24,
        /// <summary>AGC 4600 up キー</summary>
        cuF25_KEY_AGC_4600_up = 0xF25,
        /// <summary>REMOTE RECV キー</summary>
        cuF3F_KEY_REMOTE_RECV = 0xF3F,
        /// <summary>LOCK PROTECT キー</summary>
        cuF47_KEY_LOCK_PROTECT = 0xF47,
        /// <summary>LOCK UNPROTECT キー</summary>
        cuF48_KEY_LOCK_UNPROTECT = 0xF48,
        #endregion

        #region 別名
        /// <summary>フォーカス近（押下 cuF13 と同じキー）</summary>
        FocalNear = cuF13_KEY_DN_UP_IRS,
        /// <summary>フォーカス遠（押下 cuF12 と同じキー）</summary>
        FocalFar = cuF12_KEY_UP_UP_IRS,
        /// <summary>ズーム広角</summary>
        ZoomWide = 0x1000,
        /// <summary>ズーム望遠</summary>
        ZoomTelephoto = 0x1001,
        /// <summary>表示切替</summary>
        ShowToggle = 0x1002,
        #endregion
    }
}
