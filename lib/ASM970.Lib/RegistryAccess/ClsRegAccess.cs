using Microsoft.Win32;

namespace ASM970.Lib.RegistryAccess
{
    /// <summary>
    /// レジストリアクセスクラス（HKEY_CURRENT_USER配下の設定値を読み書きする）
    /// </summary>
    public class ClsRegAccess
    {
        #region 読み込み
        /// <summary>
        /// 数値を取得する。値が無いか範囲外の場合は既定値を書き込んで返す
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="defaultValue">既定値</param>
        /// <param name="min">最小値</param>
        /// <param name="max">最大値</param>
        /// <returns>設定値</returns>
        public int getRegData(string key, string name, int defaultValue, int min, int max)
        {
            // 文字列で保存された数値も読む
            int value;
            string str = getRegIpData(key, name);
            if (str != null && int.TryParse(str, out value) && min <= value && value <= max)
            {
                return value;
            }
            setRegData(key, name, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// 数値を取得する（範囲の制限なし）。値が無い場合は既定値を書き込んで返す
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="defaultValue">既定値</param>
        /// <returns>設定値</returns>
        public int getRegData(string key, string name, int defaultValue)
        {
            return getRegData(key, name, defaultValue, int.MinValue, int.MaxValue);
        }

        /// <summary>
        /// 文字列を取得する。値が無い場合は既定値を書き込んで返す
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="defaultValue">既定値</param>
        /// <returns>設定値</returns>
        public string getRegData(string key, string name, string defaultValue)
        {
            string value = getRegIpData(key, name);
            if (value != null)
            {
                return value;
            }
            setRegData(key, name, defaultValue);
            return defaultValue;
        }

        /// <summary>
        /// 画面位置を取得する（負の値も有効）。値が無い場合は既定値を書き込んで返す
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="defaultValue">既定値</param>
        /// <returns>設定値</returns>
        public int getRegDataPos(string key, string name, int defaultValue)
        {
            return getRegData(key, name, defaultValue);
        }

        /// <summary>
        /// IPアドレスを取得する（書き込みはしない）
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <returns>設定値（無い場合はnull）</returns>
        public string getRegIpData(string key, string name)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key))
            {
                object value = (rk == null) ? null : rk.GetValue(name);
                return (value == null) ? null : value.ToString();
            }
        }
        #endregion

        #region 書き込み
        /// <summary>
        /// 数値を書き込む
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="value">設定値</param>
        public void setRegData(string key, string name, int value)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(name, value, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// 文字列を書き込む
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="value">設定値</param>
        public void setRegData(string key, string name, string value)
        {
            using (RegistryKey rk = Registry.CurrentUser.CreateSubKey(key))
            {
                rk.SetValue(name, value, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// 文字列を書き込む
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        /// <param name="value">設定値</param>
        public void setRegistString(string key, string name, string value)
        {
            setRegData(key, name, value);
        }

        /// <summary>
        /// 値を削除する（無い場合は何もしない）
        /// </summary>
        /// <param name="key">キー</param>
        /// <param name="name">値の名前</param>
        public void DeleteRegistry(string key, string name)
        {
            using (RegistryKey rk = Registry.CurrentUser.OpenSubKey(key, true))
            {
                if (rk != null)
                {
                    rk.DeleteValue(name, false);
                }
            }
        }
        #endregion
    }
}
