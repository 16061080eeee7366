/*
 * Runs as a Chrome native-messaging host. Main takes a single-instance mutex, reads one
 * length-prefixed JSON request from standard input, and answers with one length-prefixed message
 * on standard output before exiting the process. The request's mode picks one of three paths: a
 * presence check, a PIN dialog plus card read whose Basic4InfoDTO is returned, or a call into a
 * COM component whose comma-separated reply becomes a HostResponse. While the main work runs, a
 * background task waits for a second message and ends the process with a warning when its mode is
 * "99". Every reply goes out through PostMessage, which URI-encodes it.
 */
using System;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Threading;
using MKPF;
using System.Runtime.Serialization.Json;
using System.IO;
using Microsoft.JScript;
using System.Reflection;
using System.Threading.Tasks;
using System.Runtime.InteropServices;

namespace ClientHost
{
    /// <summary>
    /// MKPFWindowsClientAppのメインクラスです。
    /// </summary>
    class HostBridge
    {
        /// <summary>
        /// ロガーです。
        /// </summary>
        private static readonly MKPFLogger logger = MKPFLogger.GetInstance();

        /// <summary>
        /// 多重起動防止用Mutex名です。
        /// </summary>
        private const String MKPF_MUTEX = "MKPFWindowsClientApp";

        /// <summary>
        /// エラーメッセージ（ページ移動確認ダイアログ）のタイトルです。
        /// </summary>
        private const String ERR_PAGE_MOVE_CHECK_TITLE = "マイキーID作成・登録準備ソフト\u3000エラー";

        /// <summary>
        /// エラーメッセージ（多重起動防止）です。
        /// </summary>
        private const String MKCZ4A1E_TEXT = "エラー[MKCZ4A1E]既にマイキーID作成・登録準備ソフトが起動しています。他の画面でマイキープラットフォームのページが開いていないか確認してください。";

        /// <summary>
        /// エラーメッセージ（ページ移動確認ダイアログ）です。
        /// </summary>
        private const String MKCZ722W_TEXT = "警告[MKCZ722W]表示中のページから移動されたため、マイキーID作成・登録準備ソフトを終了します。";

        /// <summary>
        /// データ送信関連のエラーです。
        /// </summary>
        private const String ERR_NORETURN = "ERR_NORETURN";

        /// <summary>
        /// エラーメッセージ（券面事項入力補助）のタイトルです。
        /// </summary>
        private const String ERR_4INFO_TITLE = "個人番号カード\u3000券面事項入力補助\u3000エラー";

        /// <summary>
        /// エラーメッセージ（タイムアウト）です。
        /// </summary>
        private const String MAZM329E_TEXT = "エラー[MAZM329E]マイナンバーカードが読み取れませんので、次の点をご確認ください。\r\n①マイナンバーカードがセットされているかを確認してください。\r\n②マイナンバーカードの読取りに対応したICカードリーダライタが正しく接続されているかを確認してください。";

        /// <summary>
        /// エラーメッセージ（パスワード誤り）です。
        /// </summary>
        private const String MAZM30FE_TEXT = "エラー[MAZM30FE]パスワードが違います。パスワードは３回連続で間違うと不正防止のためロックがかかります。ロックされた場合、お住まいの市区町村の窓口にて、パスワード初期化を申請する必要がありますので、ご注意ください。";

        /// <summary>
        /// エラーメッセージ（パスワードロック）です。
        /// </summary>
        private const String MAZM328E_TEXT = "エラー[MAZM328E]パスワードを３回連続で間違えたため、ロックされました。お住まいの市区町村の窓口にて、パスワード初期化を申請してください。";

        /// <summary>
        /// マイキーIDクライアントのメインメソッドです。
        /// </summary>
        /// <param name="args">起動引数</param>
        [STAThread]
        static void Main(string[] args)
        {
            // 多重起動防止
            using (Mutex mutex = new Mutex(false, MKPF_MUTEX))
            {
                // A zero timeout only tests the named mutex without waiting. If another process
                // already owns it, this instance sends the exists error and quits.
                if (!mutex.WaitOne(0, false))
                {
                    // The reply JSON is built by concatenation. This stays well-formed because the
                    // message constant contains no quote or backslash.
                    PostMessage("{\"MKPF\":\"exists\", \"errorMessage\":\"" + MKCZ4A1E_TEXT + "\", \"MA\":\"exists\"}");
                    Environment.Exit(0);
                    return;
                }

                // chrome拡張機能側からの標準入力を受信
                String message = ReceiveMessage();
                // ReceiveMessage returns an empty string when standard input ends before a full
                // 4-byte header, or when the header gives length 0. Either way the process ends
                // without any reply.
                if (message == null || message.Equals(""))
                {
                    Environment.Exit(0);
                }
                BrowserInputDTO input = DeserializeJson(message);

                // Windows端末起動済み確認
                if (input.mode == "ExistenceDetection")
                {
                    // The presence check is answered before the page-move watcher below starts, so
                    // this mode reads only one message.
                    PostMessage("{\"MKPF\":\"exists\", \"MA\":\"exists\"}");
                    Environment.Exit(0);
                }

                // ページ移動確認監視開始
                Task.Run(() =>
                {
                    // This second read runs on a pool thread while the main thread is busy with
                    // the dialog or the COM call. The extension can therefore end the process at
                    // any point by sending mode "99". Any other mode just lets the task finish and
                    // leaves the main flow untouched.
                    var response = DeserializeJson(ReceiveMessage());
                    if (response.mode == "99")
                    {
                        // The warning blocks this task until OK is pressed. Only then does the
                        // process exit, even if the main thread is still inside the card read.
                        MessageBox.Show(
                            MKCZ722W_TEXT,
                            ERR_PAGE_MOVE_CHECK_TITLE,
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Warning,
                            MessageBoxDefaultButton.Button1,
                            MessageBoxOptions.DefaultDesktopOnly);
                        Environment.Exit(0);
                    }
                });

                String result;
                // Any mode other than ExistenceDetection and InputAssistance falls to the COM
                // branch, where the request's className and methodName are handed to the
                // component.
                if (input.mode == "InputAssistance")
                {
                    // 入力補助を呼び出す。
                    /// パスワード入力フォーム。
                    MKPF.MKCYInputAssistanceAPForm frmPassword = new MKPF.MKCYInputAssistanceAPForm();
                    Basic4InfoDTO ret;
                    // OK comes only from the form's OK button or from Enter, both of which carry
                    // DialogResult OK. Cancel, Escape or closing the window give another result
                    // and lead to the USER_CANCELED reply.
                    if (DialogResult.OK == frmPassword.ShowDialog())
                    {
                        /// 4情報AP。
                        MKPF.MKCYInputAssistanceAPLib cyInputAssistance = new MKPF.MKCYInputAssistanceAPLib();
                        // 個人番号カードから4情報を読み込む
                        ret = cyInputAssistance.Read4Information(frmPassword.txtPassword.Text, input.randomNum).Result;
                        // Read4Information is waited on synchronously through Result on this STA
                        // thread. Only the wrong-PIN, locked-PIN and timeout statuses raise a
                        // dialog here; success and other statuses pass straight on. In each case
                        // the same DTO, with its Result code, is still posted below.
                        switch (ret.Result)
                        {
                            case ApStatus.E_PASSERR:
                                MessageBox.Show(
                                    MAZM30FE_TEXT,
                                    ERR_4INFO_TITLE,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                break;

                            case ApStatus.E_PASSLOCK:
                                MessageBox.Show(
                                    MAZM328E_TEXT,
                                    ERR_4INFO_TITLE,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                break;

                            case ApStatus.E_TIMEOUT:
                                MessageBox.Show(
                                    MAZM329E_TEXT,
                                    ERR_4INFO_TITLE,
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error,
                                    MessageBoxDefaultButton.Button1,
                                    MessageBoxOptions.DefaultDesktopOnly);
                                break;

                            default:
                                break;
                        }
                    }
                    else
                    {
                        // The status is passed as its result code, the same form the card code uses.
                        ret = new Basic4InfoDTO(ApStatus.USER_CANCELED);
                    }
                    // The OK path and the cancel path both reach this single reply, so the
                    // extension receives one Basic4InfoDTO for this mode whether or not the PIN
                    // dialog was accepted.
                    PostMessage(SerializeJson(ret));
                    Environment.Exit(0);
                }
                else
                {
                    // The component is created through COM from its registered CLSID and used
                    // through the WindowsClientApp interface it is cast to.
                    var clientApp = (MKPFWindowsClientAppLib.WindowsClientApp)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("2DDAB8B1-7677-4F0E-BCF8-9A7E93DF22C0")));
                    // Five fields from the request are passed through unchanged, and the component
                    // answers with a single string. A null answer is handled after the if block.
                    result = clientApp.WindowsClientApp(input.className, input.methodName, input.sessionId, input.token, input.signatureTarget);
                    if (result != null)
                    {
                        // The reply is taken as comma-separated fields in HostResponse constructor
                        // order: sessionId, token, errorMessage, mykeyId, status. For example,
                        // "s1,t1,,k1,0" gives an empty errorMessage and mykeyId k1.
                        String[] split = result.Split(',');
                        var responseDto = new HostResponse(split[0], split[1], split[2], split[3], split[4]);
                        PostMessage(SerializeJson(responseDto));
                        Environment.Exit(0);
                        return;
                    }
                    // When the component returns nothing, ERR_NORETURN goes in the errorMessage
                    // slot and the other four fields are empty.
                    PostMessage(SerializeJson(new HostResponse("", "", ERR_NORETURN, "", "")));
                    Environment.Exit(0);
                }
            }
        }

        /// <summary>
        /// 標準入力からデータを受信します。
        /// </summary>
        public static String ReceiveMessage()
        {
            // Reads one native-messaging frame: a 4-byte length in the machine's byte order, then
            // that many bytes. For example, header bytes 0D 00 00 00 give a length of 13 on
            // little-endian Windows.
            int messageSize = 0;
            byte[] lbs = new byte[4];
            StringBuilder stringData = new StringBuilder();
            // 標準入力を受信
            using (Stream stdin = Console.OpenStandardInput())
            {
                // 最初の4バイトを読み込む
                int headerRead = 0;
                while (headerRead < lbs.Length)
                {
                    // Read can return fewer bytes than asked for, so the loop repeats until all
                    // four header bytes arrive or the stream ends.
                    int n = stdin.Read(lbs, headerRead, lbs.Length - headerRead);
                    if (n <= 0)
                    {
                        break;
                    }
                    headerRead += n;
                }
                // メッセージサイズを取得する
                if (headerRead == lbs.Length)
                {
                    messageSize = BitConverter.ToInt32(lbs, 0);
                }
                // 読み込んだサイズ分ループ（ストリーム終端で終了）
                for (int idx = 0; idx < messageSize; ++idx)
                {
                    // 1バイトずつ読み込み、文字列として連結
                    int b = stdin.ReadByte();
                    // If the stream ends early, the loop stops and the bytes read so far are
                    // returned.
                    if (b < 0)
                    {
                        break;
                    }
                    // Each byte becomes one char with the same numeric code, so the string holds
                    // the raw bytes one per char.
                    stringData.Append((char)b);
                }
            }
            // MKPFLogger's level is the constant NONE, so this call and the other Debug calls
            // write nothing while that constant stays as it is.
            logger.Debug(String.Format("標準入力データ：{0}", stringData));
            return stringData.ToString();
        }

        /// <summary>
        /// 標準出力へデータを送信します。
        /// </summary>
        public static void PostMessage(String stringData)
        {
            logger.Debug("標準出力データ(エンコード前)：" + stringData);
            // 連携のため送信データははエンコードする。
            stringData = "\"" + GlobalObject.encodeURIComponent(stringData) + "\"";

            // 長さを送信（最初の４バイト）
            byte[] lbs = BitConverter.GetBytes(stringData.Length);
            // The encoded text is wrapped in quotes, so the payload is a JSON string literal.
            // Percent-encoding leaves only ASCII, so the char count equals the byte count the
            // header must hold. For example, a b becomes "a%20b" with its quotes, which is 7 chars
            // and header bytes 07 00 00 00. The header bytes go out raw before the text is written
            // through Console.
            using (Stream stdout = Console.OpenStandardOutput())
            {
                for (int idx = 0; idx < lbs.Length; ++idx)
                {
                    // 1バイトずつ出力
                    stdout.WriteByte(lbs[idx]);
                }
            }
            // 文字列を送信（それ以降の全バイト）
            Console.Write(stringData);
        }

        /// <summary>
        /// Chrome拡張機能に返却するレスポンスをシリアライズします。
        /// </summary>
        public static String SerializeJson(HostResponse obj)
        {
            String ret;
            // DataContractJsonSerializer writes the HostResponse members in their DataMember
            // Order, 1 to 5. The UTF-8 bytes are then turned back into a string for PostMessage.
            var ser = new DataContractJsonSerializer(typeof(HostResponse));
            using (var msOut = new MemoryStream())
            {
                // JSONに変換
                ser.WriteObject(msOut, obj);
                // JSON文字列を出力
                ret = Encoding.UTF8.GetString(msOut.ToArray());
            }
            return ret;
        }

        /// <summary>
        /// Chrome拡張機能に返却する4情報レスポンスをシリアライズします。
        /// </summary>
        public static String SerializeJson(Basic4InfoDTO obj)
        {
            String ret;
            // Same steps as the HostResponse overload, with the contract taken from Basic4InfoDTO
            // instead.
            var ser = new DataContractJsonSerializer(typeof(Basic4InfoDTO));
            using (var msOut = new MemoryStream())
            {
                // JSONに変換
                ser.WriteObject(msOut, obj);
                // JSON文字列を出力
                ret = Encoding.UTF8.GetString(msOut.ToArray());
            }
            return ret;
        }

        /// <summary>
        /// Chrome拡張機能から受信する起動情報にデシリアライズします。
        /// </summary>
        public static BrowserInputDTO DeserializeJson(String str)
        {
            BrowserInputDTO ret;
            // The string is encoded as UTF-8 and read against the BrowserInputDTO contract. Main
            // reads mode, randomNum, className, methodName, sessionId, token and signatureTarget
            // from the result.
            var ser = new DataContractJsonSerializer(typeof(BrowserInputDTO));
            using (var msIn = new MemoryStream(Encoding.UTF8.GetBytes(str)))
            {
                // JSONをデシリアライズ
                ret = (BrowserInputDTO)ser.ReadObject(msIn);
            }
            return ret;
        }

        /// <summary>
        /// バージョンを返します。
        /// </summary>
        public static string GetVersion()
        {
            // Returns the four-part assembly version, major.minor.build.revision.
            return Assembly.GetExecutingAssembly().GetName().Version.ToString();
        }
    }
}
