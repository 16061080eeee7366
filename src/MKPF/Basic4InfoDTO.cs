/*
 * Carries the outcome of a four-item personal information read as a data contract whose members
 * serialize under the lowercase names result, name, address, birthday, sex, authCert and hash, in
 * that order. One constructor fills every field, and the other sets only the result and leaves the
 * six data fields null. ResultCode holds the result codes as one-character strings.
 */
using System.Runtime.Serialization;

namespace MKPF
{
    [DataContract]
    public class Basic4InfoDTO
    {
        // 返り値
        [ DataMember( Name="result", Order=1 ) ]
        public string Result { get; private set; }
        // 4情報の名前
        [ DataMember( Name="name", Order=2 ) ]
        public string Name { get; private set; }
        // 4情報の住所
        [ DataMember( Name="address", Order=3 ) ]
        public string Address { get; private set; }
        // 4情報の誕生日
        [ DataMember( Name="birthday", Order=4 ) ]
        public string Birthday { get; private set; }
        // 4情報の性別
        [ DataMember( Name="sex", Order=5 ) ]
        public string Sex { get; private set; }
        // 認証用公開鍵証明書
        [ DataMember( Name="authCert", Order=6 ) ]
        public string AuthCert { get; private set; }
        // 認証用公開鍵証明書に対するハッシュ
        [ DataMember( Name="hash", Order=7 ) ]
        public string Hash { get; private set; }
 
        public Basic4InfoDTO( string result, string name, string address, string birthday, string sex, string authCert, string hash )
        {
            this.Result = result;
            this.Name = name;
            this.Address = address;
            this.Birthday = birthday;
            this.Sex = sex;
            this.AuthCert = authCert;
            this.Hash = hash;
        }
 
        /// <summary>
        /// Result-only form: every other property is set to null, so ToString shows them as empty
        /// text, e.g. "result=9 name= address= birthday= ..." for a result of "9".
        /// </summary>
        public Basic4InfoDTO( string result )
        {
            this.Result = result;
            this.Name = null;
            this.Address = null;
            this.Birthday = null;
            this.Sex = null;
            this.AuthCert = null;
            this.Hash = null;
        }

        public override string ToString()
        {
            return "result=" + Result + " name=" + Name + " address=" + Address 
                + " birthday=" + Birthday + " sex=" + Sex 
                + " authCert=" + AuthCert + " hash=" + Hash;
        }
    }
 
    /// <summary>
    /// Each code is a one-character string, matching the string type of Result, so a check against
    /// it is a string comparison such as Result == ResultCode.SUCCESS.
    /// </summary>
    public class ResultCode
    {
        public const string SUCCESS = "0";
        public const string CANCEL = "1";
        public const string PASSWORD_ERROR = "2";
        public const string AP_LOCKED = "3";
        public const string OTHER_ERROR = "9";
    }
}
