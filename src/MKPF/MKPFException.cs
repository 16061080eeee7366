using System;

namespace MKPF
{
    /// <summary>
    /// MKPF用の例外クラス。
    /// </summary>
    public class MKPFException : Exception
    {
        /// <summary>
        /// resultCodeのGetterです。
        /// </summary>
        public string ResultCode { get; private set; }

        /// <summary>
        /// 引数無しのコンストラクタです。
        /// </summary>
        public MKPFException() : base()
        {
        }

        /// <summary>
        /// 引数ありのコンストラクタです。
        /// </summary>
        /// <param name="message">メッセージ</param>
        /// <param name="resultCode">結果番号</param>
        public MKPFException(String message, String resultCode) : base(message)
        {
            // ResultCode carries an ApStatus code such as E_TIMEOUT or a plain code such as "9".
            // The parameterless constructor leaves it null.
            this.ResultCode = resultCode;
        }
    }
}
