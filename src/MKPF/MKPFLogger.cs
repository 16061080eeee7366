using System;
using System.IO;
using System.Text;
using System.Threading;

namespace MKPF
{
    /// <summary>
    /// ロガークラスです。
    /// </summary>
    public class MKPFLogger
    {
        /// <summary>
        /// インスタンスです。
        /// </summary>
        private static MKPFLogger instance = null;

        /// <summary>
        /// ログの出力先です。
        /// </summary>
        private readonly String LogFileName = "MKPFEXE.log";

        /// <summary>
        /// IOのロックオブジェクトです。
        /// </summary>
        private readonly object lockObj = new object();

        /// <summary>
        /// StreamWriterクラスです。
        /// </summary>
        private StreamWriter logWriter;

        /// <summary>
        /// ログ出力レベルです。
        /// </summary>
        private const LogLevel logLevel = LogLevel.NONE;

        /// <summary>
        /// インスタンスを取得します。
        /// </summary>
        public static MKPFLogger GetInstance()
        {
            // The instance is created on the first call, and every class then shares it through
            // its own static field.
            if (instance == null)
            {
                instance = new MKPFLogger();
            }

            return instance;
        }

        /// <summary>
        /// ログのレベルです。
        /// </summary>
        private enum LogLevel
        {
            /// <summary>
            /// 出力無し
            /// </summary>
            NONE,
            /// <summary>
            /// エラー
            /// </summary>
            ERROR,
            /// <summary>
            /// 情報
            /// </summary>
            INFO,
            /// <summary>
            /// デバッグ
            /// </summary>
            DEBUG
        }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        private MKPFLogger()
        {
        }

        /// <summary>
        /// エラーログを記録します。
        /// </summary>
        public void Error(String msg)
        {
            if (logLevel >= LogLevel.ERROR)
            {
                OutputLog(LogLevel.ERROR, msg);
            }
        }

        /// <summary>
        /// エラーログを記録します。
        /// </summary>
        public void Error(String msg, Exception ex)
        {
            if (logLevel >= LogLevel.ERROR)
            {
                OutputLog(LogLevel.ERROR, msg + Environment.NewLine + ex);
            }
        }

        /// <summary>
        /// 情報ログを記録します。
        /// </summary>
        public void Info(String msg)
        {
            if (logLevel >= LogLevel.INFO)
            {
                OutputLog(LogLevel.INFO, msg);
            }
        }

        /// <summary>
        /// デバッグログを記録します。
        /// </summary>
        public void Debug(string msg)
        {
            if (logLevel >= LogLevel.DEBUG)
            {
                OutputLog(LogLevel.DEBUG, msg);
            }
        }

        /// <summary>
        /// ログを出力します。
        /// </summary>
        private void OutputLog(LogLevel level, String msg)
        {
            int threadId = Thread.CurrentThread.ManagedThreadId;
            // Each line holds a timestamp to the millisecond, the managed thread id, the level
            // name and the message, in that order.
            string outputStr = string.Format("[{0}][{1}][{2}] {3}", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff"), threadId, level.ToString(), msg);
            // One writer is shared by all threads, so the lock keeps lines from different threads
            // from interleaving.
            lock (lockObj)
            {
                // The file is opened on the first line to be written, beside the executable.
                if (logWriter == null)
                {
                    InitLogWriter(new FileInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, LogFileName)));
                }
                logWriter.WriteLine(outputStr);
            }
        }

        /// <summary>
        /// ログ出力先を初期化します。
        /// </summary>
        private void InitLogWriter(FileInfo logPath)
        {
            // StreamWriter cannot create a missing folder, so the directory is made first.
            if (!Directory.Exists(logPath.DirectoryName))
            {
                Directory.CreateDirectory(logPath.DirectoryName);
            }
            // Append mode keeps lines from earlier runs, and the file is written in UTF-8.
            logWriter = new StreamWriter(logPath.FullName, true, Encoding.UTF8);
            // Each line is flushed at once, so it is on disk even when the process ends through
            // Environment.Exit.
            logWriter.AutoFlush = true;
        }
    }
}
