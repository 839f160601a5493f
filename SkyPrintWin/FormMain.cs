/*
 * Carries out one print request each time the window opens: Load restores saved settings and lists
 * the installed printers, and Shown checks the request already parsed into URLData, sends its
 * printer command through BCPControl to the saved driver, shows the outcome and reports it to any
 * callback URL. The setting controls write into the shared SettingData and save it on each change.
 */
using log4net;
using SkyPrintWin.Properties;
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Reflection;
using System.Web;
using System.Windows.Forms;
using ZALDEFEN.BCP.Windows.Components;

namespace SkyPrintWin
{
    public partial class FormMain : Form
    {
        private static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public FormMain()
        {
            InitializeComponent();
        }

        private void FormMain_Load(object sender, EventArgs e)
        {
            // Settings are loaded before GetInstance is read, so the instance below already holds
            // the saved values.
            SettingData.LoadSetting();
            SettingData setting = SettingData.GetInstance();
            try
            {
                foreach (string printer in PrinterSettings.InstalledPrinters)
                {
                    comboBoxPrinter.Items.Add(printer);
                }
            }
            catch (Exception ex)
            {
                //一覧が取れなければ入力されたプリンタ名だけを使う
                log.Warn("プリンタ一覧を取得できません", ex);
            }
            // These assignments fire TextChanged or CheckedChanged when the value differs, so the
            // handlers save the same values straight back.
            comboBoxPrinter.Text = setting.DriverName;
            checkBoxAutoClose.Checked = setting.AutoClose;
            checkBoxMinimumStart.Checked = setting.MinimumStart;
            if (setting.MinimumStart)
            {
                WindowState = FormWindowState.Minimized;
            }
        }

        /// <summary>
        /// 表示されたらURLの処理を行い、結果を表示してコールバックへ返す
        /// </summary>
        private void FormMain_Shown(object sender, EventArgs e)
        {
            URLData urlData = URLData.getInstance();
            string message;
            // The first failing check picks the message: parse error, then empty command, then no
            // printer chosen; only when all three pass is anything sent.
            if (urlData.parseResult == false)
            {
                message = urlData.errorMessage;
            }
            else if (string.IsNullOrEmpty(urlData.printerCommand))
            {
                //URLから送るデータが得られなかった
                message = Resources.ERROR_URL;
            }
            else if (string.IsNullOrEmpty(SettingData.GetInstance().DriverName))
            {
                message = Resources.MES_SELECT_PRINTER;
            }
            else
            {
                message = print(urlData);
            }
            // Success is an exact match with the text print returns on success, so validation
            // errors also give result code 1.
            bool success = (message == Resources.SUCCESS);
            log.Info("結果：" + message);
            labelMessage.Text = success ? message : message + "\n\n" + Resources.ERROR_CLOSE;

            string callback;
            if (urlData.parameters != null && urlData.parameters.TryGetValue(URLData.PARA_CALLBACK, out callback))
            {
                // Result code 0 means success and 1 failure; the message goes without the close
                // hint and is URL-encoded into one query value.
                string url = callback + URLData.PARA_QUERY
                    + URLData.PARA_RESULTCODE + URLData.PARA_EQUAL + (success ? 0 : 1) + URLData.PARA_DELIMETER
                    + URLData.PARA_RESULTMESSAGE + URLData.PARA_EQUAL + HttpUtility.UrlEncode(message);
                //Mono(Linux)の Process.Start はURLを開けないので xdg-open に渡す
                if (Environment.OSVersion.Platform == PlatformID.Unix)
                {
                    Process.Start("xdg-open", "\"" + url + "\"");
                }
                else
                {
                    Process.Start(url);
                }
            }

            // Closes only on success. AUTOCLOSE_YES in the request closes, AUTOCLOSE_NO keeps the
            // window open, and any other value falls back to the saved AutoClose, so AUTOCLOSE_NO
            // with the setting on still stays open.
            if (success && (urlData.autoClose == URLData.AUTOCLOSE_YES
                || (urlData.autoClose != URLData.AUTOCLOSE_NO && SettingData.GetInstance().AutoClose)))
            {
                Close();
            }
        }

        /// <summary>
        /// プリンタドライバのポートへ送る。結果のメッセージを返す
        /// </summary>
        private string print(URLData urlData)
        {
            long result;
            try
            {
                // The using block disposes the component on every return, including the early
                // ones; the Result codes are dropped and only the failing step chooses the
                // message.
                using (BCPControl bcp = new BCPControl())
                {
                    bcp.PortSetting = "DRV:" + SettingData.GetInstance().DriverName;
                    // Set before SendData, which encodes the command with this code page.
                    bcp.CodePage = urlData.codePage;
                    if (bcp.OpenPort(out result) == false)
                    {
                        return Resources.ERROR_OPENPORT;
                    }
                    if (bcp.SendData(urlData.printerCommand, out result) == false)
                    {
                        return Resources.ERROR_WRITEPORT;
                    }
                    if (bcp.ClosePort(out result) == false)
                    {
                        return Resources.ERROR_PRINT;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions from the component, including its construction, become a start error
                // message instead of escaping the handler.
                log.Error("印刷コンポーネントのエラー", ex);
                return Resources.ERROR_START;
            }
            return Resources.SUCCESS;
        }

        private void comboBoxPrinter_TextChanged(object sender, EventArgs e)
        {
            SettingData.GetInstance().DriverName = comboBoxPrinter.Text;
            SettingData.SaveSetting();
        }

        private void checkBoxAutoClose_CheckedChanged(object sender, EventArgs e)
        {
            SettingData.GetInstance().AutoClose = checkBoxAutoClose.Checked;
            SettingData.SaveSetting();
        }

        private void checkBoxMinimumStart_CheckedChanged(object sender, EventArgs e)
        {
            SettingData.GetInstance().MinimumStart = checkBoxMinimumStart.Checked;
            SettingData.SaveSetting();
        }

        private void buttonClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
