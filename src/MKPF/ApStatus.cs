namespace MKPF
{
    /// <summary>
    /// 券面入力補助APの処理結果です。
    /// The values are the result codes that Read4Information returns, so Result can be switched on.
    /// </summary>
    public class ApStatus
    {
        // キャンセル
        public const string USER_CANCELED = ResultCode.CANCEL;
        // パスワード誤り（SW1=63）
        public const string E_PASSERR = ResultCode.PASSWORD_ERROR;
        // パスワードロック（SW1=69 SW2=84）
        public const string E_PASSLOCK = ResultCode.AP_LOCKED;
        // カード読み取り失敗
        public const string E_TIMEOUT = ResultCode.OTHER_ERROR;
    }
}
