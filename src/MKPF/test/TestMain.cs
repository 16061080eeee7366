using MKPF.dto;
using MKPF.SmartCardUtils;
using Pcsc;
using System;
using System.Windows.Forms;

namespace MKPF.test
{
    public class TestMain
    {
        private static readonly MKPFLogger logger = MKPFLogger.GetInstance();

        /// <summary>
        /// Manual check of the PIN form and card read, using a fixed 32-character randomNum. The
        /// process exits only after OK; on Cancel the method disposes the form and returns.
        /// </summary>
        public static void TestMainLogic()
        {
            /// パスワード入力フォーム。
            MKPF.MKCYInputAssistanceAPForm frmPassword = new MKPF.MKCYInputAssistanceAPForm();
            if (DialogResult.OK == frmPassword.ShowDialog())
            {
                /// 4情報AP。
                MKPF.MKCYInputAssistanceAPLib cyInputAssistance = new MKPF.MKCYInputAssistanceAPLib();
                // 個人番号カードから4情報とSignatureを取り出す。
                Basic4InfoDTO ret = cyInputAssistance.Read4Information(frmPassword.txtPassword.Text, "12345678901234567890123456789012").Result;
                logger.Debug(string.Format("4情報={0}",ret));
                logger.Debug("テスト終了");
                Environment.Exit(0);
            }
            frmPassword.Dispose();
        }
    }
}
