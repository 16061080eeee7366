/*
 * Holds the COM-branch reply as a JSON data contract whose five string members serialize in a
 * fixed order. The private setters mean the values are set only by the constructor.
 */
using System.Runtime.Serialization;

namespace ClientHost
{
    /// <summary>
    /// Chrome拡張機能に返却するレスポンスです。
    /// </summary>
    [DataContract]
    class HostResponse
    {
        /// <summary>
        /// セッションIDです。
        /// </summary>
        [DataMember(Order = 1)]
        public string sessionId { get; private set; }

        /// <summary>
        /// トークンです。
        /// </summary>
        [DataMember(Order = 2)]
        public string token { get; private set; }

        /// <summary>
        /// エラーメッセージです。
        /// </summary>
        [DataMember(Order = 3)]
        public string errorMessage { get; private set; }

        /// <summary>
        /// マイキーIDです。
        /// </summary>
        [DataMember(Order = 4)]
        public string mykeyId { get; private set; }

        /// <summary>
        /// ステータスです。
        /// </summary>
        [DataMember(Order = 5)]
        public string status { get; private set; }

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        public HostResponse(string sessionId, string token, string errorMessage, string mykeyId, string status)
        {
            // The parameters follow the same order as the comma-separated fields that HostBridge
            // splits from the COM reply.
            this.sessionId = sessionId;
            this.token = token;
            this.errorMessage = errorMessage;
            this.mykeyId = mykeyId;
            this.status = status;
        }
    }
}
