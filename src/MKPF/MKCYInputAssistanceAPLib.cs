/*
 * Reads a person's four basic details from a smart card through the Windows smart card API and
 * checks them cryptographically before handing them back. Read4Information is the only public
 * entry point. It finds a reader holding a card, opens one connection and runs fixed steps in
 * order: select the input-assistance application, check its version, verify the PIN, read the
 * keys, verify a chain of RSA signatures, run a challenge-response, then switch applications and
 * read a user certificate. Each step throws MKPFException with a ResultCode, which the entry point
 * turns into a result DTO. On success it also returns an HMAC-SHA256 check string over the
 * returned fields plus the caller's random string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Windows.Devices.Enumeration;
using Windows.Devices.SmartCards;
using Windows.Foundation.Metadata;
using MKPF.dto;
using Pcsc;

namespace MKPF
{

    /// <summary>
    /// 券面入力補助APライブラリクラス
    /// </summary>
    public class MKCYInputAssistanceAPLib
    {

        /// <summary>ロガー</summary>
        private static readonly MKPFLogger Logger = MKPFLogger.GetInstance();

        /// <summary>キーワード</summary>
        private const string Keyword = "YOUR_HMAC_KEY_HERE";

        /// <summary>処理完了を通知するためのシグナル(CountdownEvent)</summary>
        private readonly CountdownEvent _finishEvent = new CountdownEvent(1);

        /// <summary>マイナンバーカードのICカードリーダーのデバイス情報</summary>
        private SmartCardReader _cardReader;

        /// <summary>
        /// 4情報を取得する
        /// </summary>
        /// <param name="password">4桁の暗証番号</param>
        /// <param name="randomNum">乱数文字列(任意の文字列)</param>
        public async System.Threading.Tasks.Task<Basic4InfoDTO> Read4Information(string password, string randomNum)
        {
            // 前回の呼び出しで0になったカウントを1に戻す
            _finishEvent.Reset();
            try
            {
                // Uses the first card found in the first reader that holds a card. Both a missing
                // smart card API and the absence of any card end up as OTHER_ERROR through
                // MKPFException.
                var smartCard = await Cardreader();

                // The connection is disposed when the using block exits, including when a later
                // step throws. Every card exchange below shares this single connection.
                using (var connection = await Connect(smartCard))
                {
                    // The calls below must keep this order because each select command decides
                    // which file the following ReadFromCard call reads. Any step that fails
                    // throws, so no later step runs.
                    await InputAssistanceAPSelect(connection);
                    // The returned DTO is not used further. The call matters only because
                    // APInformationRead rejects an unsupported application version before the PIN
                    // is sent.
                    var baseInfoDto = await APInformationRead(connection);
                    await AuthenticationWith4Pin(connection, password);
                    var internalAuthDto = await InternalAuthPKeyRead(connection);
                    var signatureVerificationDto = await SignatureVerificationRead(connection);
                    // The local key list is loaded from an embedded resource on every call. It
                    // anchors the chain: resource key, then signature certificate, then
                    // internal-auth key, and then both the four-info signature and the challenge
                    // response.
                    var swDataFileRecords = ReadVerifyCertPKey();
                    // The certificate's own key ID selects which resource record verifies it. The
                    // certificate key is only relied on in the next steps after this check passes.
                    VerifySigPKeyCert(swDataFileRecords, signatureVerificationDto.ProverKeyID, signatureVerificationDto);
                    // The internal-auth key is trusted only after this check. VerifyInner later
                    // relies on it to check the card's challenge response.
                    VerifyInnerAuthPKey(signatureVerificationDto, internalAuthDto);
                    var fourInfoDto = await FourInformationRead(connection);
                    var myNumberDto = await ReadMynumberInformation(connection);
                    // Checks the signature returned with the personal number. The four details
                    // read just above are not passed to this check.
                    Verify4InformationSig(signatureVerificationDto, myNumberDto);
                    await VerifyInner(connection, internalAuthDto);
                    // After this select, commands go to the JPKI application, so all
                    // input-assistance reads must finish before this line.
                    await JpkiApSelect(connection);
                    await AuthenticationUsersCertSelect(connection);
                    var authCertDto = await ReadAuthUserCert(connection);
                    // The check string hashes the same UTF-8 decoded fields that are returned
                    // below, together with the certificate hex and the caller's randomNum. A
                    // receiver holding the same key can recompute it from the returned values.
                    var authCheckStr = CalcAuthCheckStr(fourInfoDto, authCertDto, randomNum);
                    Logger.Debug("すべての処理に成功");
                    // Each byte field is decoded as UTF-8. Invalid sequences become replacement
                    // characters rather than throwing.
                    return new Basic4InfoDTO(ResultCode.SUCCESS,
                        Encoding.UTF8.GetString(fourInfoDto.Name),
                        Encoding.UTF8.GetString(fourInfoDto.Address),
                        Encoding.UTF8.GetString(fourInfoDto.Birthday),
                        Encoding.UTF8.GetString(fourInfoDto.Sex),
                        authCertDto.GetAllDataHex(),
                        authCheckStr
                    );
                }

            }
            catch (MKPFException e)
            {
                // MKPFException carries the specific ResultCode set at the failing step, for
                // example PASSWORD_ERROR or AP_LOCKED. That code is passed to the caller
                // unchanged.
                Logger.Error("エラー終了", e);
                return new Basic4InfoDTO(e.ResultCode);
            }
            catch (Exception e)
            {
                Logger.Error("エラー終了", e);

                // Any other exception is reduced to OTHER_ERROR. This covers API exceptions, a
                // missing resource, and parse or cryptographic errors.
                return new Basic4InfoDTO(ResultCode.OTHER_ERROR);
            }
            finally
            {
                // Signalled on every exit path, success or failure, so a waiter on the countdown
                // event is always released. Each call resets the count to 1 first, so a second call
                // on the same instance signals it once again.
                _finishEvent.Signal();
            }
        }


        /// <summary>
        /// カードリーダ情報の取得
        /// </summary>
        /// <returns>最初に見つかったスマートカード</returns>
        private async System.Threading.Tasks.Task<SmartCard> Cardreader()
        {
            Logger.Debug("----開始(Begin)----");
            // FindCardreader returns null only when the smart card type is absent. An empty device
            // list is not null, so it falls through to the card==null check below.
            var detailsCollection = await FindCardreader();
            if (detailsCollection == null)
            {
                Logger.Error("カードリーダ未検出");
                Logger.Error("カードリーダ情報が読み取れませんでした。");
                throw new MKPFException("カードリーダ情報が読み取れませんでした。", ResultCode.OTHER_ERROR);
            }

            SmartCard card = null;
            // Readers are tried in enumeration order. _cardReader is overwritten on each pass, so
            // after the loop it holds the reader whose card was chosen, or the last reader tried
            // if none had a card.
            foreach (var details in detailsCollection)
            {
                // DeviceInformationからSmartCardReaderを生成
                _cardReader = await SmartCardReader.FromIdAsync(details.Id);

                // カードを見つけ、なければ次のカードリーダへ
                var cards = await _cardReader.FindAllCardsAsync();
                Logger.Debug(string.Format("カードリーダ名={0} 見つかったカードの枚数={1}", _cardReader.Name, cards.Count));
                // A reader with no card is skipped. For example, with readers A (0 cards) and B (2
                // cards), B's first card is chosen.
                if (cards.Count < 1)
                {
                    continue;
                }
                card = cards[0];
                break;
            }
            // This is reached with a null card when the device list is empty or no reader held any
            // card.
            if (card == null)
            {
                throw new MKPFException("カードが見つかりませんでした。", ResultCode.OTHER_ERROR);
            }
            return card;
        }


        /// <summary>
        /// スマートカードに接続
        /// </summary>
        /// <param name="smartCard">スマートカード</param>
        /// <returns>SmartCardConnection</returns>
        private async System.Threading.Tasks.Task<SmartCardConnection> Connect(SmartCard smartCard)
        {
            Logger.Debug("----接続(Connect)----");
            // The caller owns the returned connection and must dispose it.
            return await smartCard.ConnectAsync();
        }


        /// <summary>
        /// 券面入力補助APのセレクト
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task InputAssistanceAPSelect(SmartCardConnection connection)
        {
            Logger.Debug("----券面入力補助APセレクト(SelectAp)----");
            // Any response that does not count as Succeeded aborts the run. The status words are
            // not inspected here.
            var result = await connection.TransceiveAsync(new CommandSelectInputAssistanceAP());
            if (!result.Succeeded)
            {
                throw new MKPFException("券面入力補助APセレクトに失敗", ResultCode.OTHER_ERROR);
            }
        }


        /// <summary>
        /// AP基本情報の読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<APBasicInfoDTO> APInformationRead(SmartCardConnection connection)
        {
            Logger.Debug("----AP基本情報読み出し(ReadAPBasicInformation)----");

            {
                // AP基本情報選択
                Logger.Debug("AP基本情報選択");
                // Selects the basic-info file. The read below then takes its data from this
                // selection.
                var result = await connection.TransceiveAsync(new CommandReadAPBasicInfo());
                if (!result.Succeeded)
                {
                    throw new MKPFException("AP基本情報選択に失敗", ResultCode.OTHER_ERROR);
                }
            }

            {
                // AP基本情報読み出し
                Logger.Debug("----AP基本情報読み出し----");
                // Reads from whatever file the preceding select left current on the connection.
                var baseInfoDto = await APBasicInfoDTO.ReadFromCard(connection);
                Logger.Debug($"AP基本情報： {baseInfoDto}");
                // 読み込んだバージョンが1以外の場合は処理対象外として終了
                if (baseInfoDto.APVersion[0] != 0x01)
                {
                    throw new MKPFException("処理対象外のAP仕様バージョンのため終了", ResultCode.OTHER_ERROR);
                }
                return baseInfoDto;
            }

        }


        /// <summary>
        /// 4PINによる認証(Verify)
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        /// <param name="password">4桁の暗証番号</param>
        private async System.Threading.Tasks.Task AuthenticationWith4Pin(SmartCardConnection connection, string password)
        {
            Logger.Debug("----4PIN照合(Verify4pin)----");
            // The password is passed to the command as given, with no length or digit check here.
            var result = await connection.TransceiveAsync(new CommandVerifyPin(password));
            if (!result.Succeeded)
            {
                Logger.Error("4PIN照合に失敗");
                // SW1=63の場合
                if (result.SW1 == 0x63)
                {
                    // 16進数の下1桁で試行回数許容値を取得して表示する
                    var trialCount = result.SW2 & 0xf;
                    Logger.Info($"試行回数許容値={trialCount}");
                    throw new MKPFException("パスワードエラー", ResultCode.PASSWORD_ERROR);
                }
                // SW1=69 SW2=84の場合
                if (result.SW1 == 0x69 && result.SW2 == 0x84)
                {
                    throw new MKPFException("券面事項入力補助AP閉塞エラー", ResultCode.AP_LOCKED);
                }
                // 予期しないSW1またはSW2だった場合
                throw new MKPFException("4PIN照合エラー時のSW1とSW2の値が想定外", ResultCode.OTHER_ERROR);
            }
        }


        /// <summary>
        /// 内部認証用公開鍵の読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<InternalAuthDTO> InternalAuthPKeyRead(SmartCardConnection connection)
        {
            Logger.Debug("----内部認証用公開鍵読み出し(ReadInnerAuthPKey)----");
            {
                // 内部認証用公開鍵選択
                Logger.Debug("内部認証用公開鍵選択");
                // Selects the internal-auth public key file so that InternalAuthDTO.ReadFromCard
                // reads it.
                var result = await connection.TransceiveAsync(new CommandSelectInternalAuth());
                if (!result.Succeeded)
                {
                    throw new MKPFException("内部認証用公開鍵選択に失敗", ResultCode.OTHER_ERROR);
                }
            }

            {
                // 内部認証用公開鍵読み出し
                Logger.Debug("内部認証用公開鍵読み出し");
                // The DTO holds the key (modulus and exponent) plus a signature over it.
                // VerifyInnerAuthPKey checks that signature before VerifyInner uses the key.
                var internalAuthDto = await InternalAuthDTO.ReadFromCard(connection);
                Logger.Debug($"内部認証用公開鍵DTO： {internalAuthDto}");
                return internalAuthDto;
            }
        }


        /// <summary>
        /// 署名検証用公開鍵証明書の読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<SignatureVerificationDTO> SignatureVerificationRead(SmartCardConnection connection)
        {
            Logger.Debug("----署名検証用公開鍵証明書読み出し(ReadSigPKeyCert)----");
            {
                // 署名検証用公開鍵証明書選択
                Logger.Debug("署名検証用公開鍵証明書選択");
                // Selects the signature-verification certificate file for the read below.
                var result = await connection.TransceiveAsync(new CommandSelectSignatureVerification());
                if (!result.Succeeded)
                {
                    throw new MKPFException("署名検証用公開鍵証明書選択に失敗", ResultCode.OTHER_ERROR);
                }
            }

            {
                // 署名検証用公開鍵証明書読み出し
                Logger.Debug("署名検証用公開鍵証明書読み出し");
                // Supplies the key ID used to look up the resource record, the signature checked
                // against that record, and the key used in the next two verifications.
                var signatureVerificationDto = await SignatureVerificationDTO.ReadFromCard(connection);
                Logger.Debug($"署名検証用公開鍵証明書DTO： {signatureVerificationDto}");
                return signatureVerificationDto;
            }
        }


        /// <summary>
        /// 証明書検証用公開鍵（署名検証用）の取得
        /// </summary>
        /// <returns>SWデータファイルのレコードの配列</returns>
        private List<SWDataFileRecordDTO> ReadVerifyCertPKey()
        {
            Logger.Debug("----証明書検証用公開鍵（署名検証用）の取得(ReadVerifyCertPKey)----");

            // Receives one record per line of the resource, in file order.
            var swDataFileRecords = new List<SWDataFileRecordDTO>();

            // If the resource name is not found, the stream is null and the StreamReader
            // constructor throws. The entry point then reports that as OTHER_ERROR.
            using (var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("MKPF.resource.JKY5000033.txt"))
            {
                using (var reader = new System.IO.StreamReader(stream, System.Text.Encoding.UTF8))
                {
                    {
                        string strBuf;
                        // Each line is split on commas. Field 0 is the key ID and field 1 is the
                        // modulus, and later fields are ignored. A line with no comma, including a
                        // blank line, makes splitData[1] throw.
                        while ((strBuf = reader.ReadLine()) != null)
                        {
                            var splitData = strBuf.Split(',');

                            var keyId = Pcsc.Util.StringToBytes(splitData[0]);
                            var publicKeyN = Pcsc.Util.StringToBytes(splitData[1]);


                            // Only the key ID and modulus come from the file. The exponent read
                            // later as PublicKeyE is whatever SWDataFileRecordDTO supplies.
                            var swDataFileRecord = new SWDataFileRecordDTO(keyId, publicKeyN);
                            swDataFileRecords.Add(swDataFileRecord);
                        }
                    }
                }
            }

            return swDataFileRecords;
        }


        /// <summary>
        /// 証明書検証用公開鍵（署名検証用）による署名検証用公開鍵証明書の検証
        /// </summary>
        /// <param name="swDataFileRecords">SWデータファイルのレコードの配列</param>
        /// <param name="keyId">鍵ID</param>
        /// <param name="signatureVerificationDto">SignatureVerificationDTO</param>
        private static void VerifySigPKeyCert(
            List<SWDataFileRecordDTO> swDataFileRecords,
            byte[] keyId,
            SignatureVerificationDTO signatureVerificationDto
            )
        {
            Logger.Debug("----証明書検証用公開鍵（署名検証用）による署名検証用公開鍵証明書の検証(VerifySigPKeyCert)----");


            // 検証に使用する公開鍵のデータを取得する
            var swDataFileRecord = swDataFileRecords.Find(rec => rec.KeyID.SequenceEqual(keyId));
            if (swDataFileRecord == null)
            {
                throw new MKPFException("鍵IDに一致するSWデータファイルのレコードが存在しませんでした", ResultCode.OTHER_ERROR);
            }
            Logger.Debug(string.Format("鍵IDが一致するレコード={0}", swDataFileRecord));

            // The 2048 passed here does not fix the key used. ImportParameters replaces the key,
            // so the record's modulus decides the key actually used for verification.
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048))
            {
                var rsaParameters = new RSAParameters
                {
                    Modulus = swDataFileRecord.PublicKeyN,
                    Exponent = swDataFileRecord.PublicKeyE
                };

                // Only the public modulus and exponent are imported, which is enough for
                // VerifyHash.
                rsaCryptoServiceProvider.ImportParameters(rsaParameters);
                // 署名検証してその結果を返す
                var result = rsaCryptoServiceProvider.VerifyHash(
                    signatureVerificationDto.GetSHA256Hash(),
                    CryptoConfig.MapNameToOID("SHA256"),
                    signatureVerificationDto.SignatureData);
                Logger.Debug(string.Format("署名検証結果={0}", result));

                // 検証できなかった場合には強制終了
                if (!result)
                {
                    throw new MKPFException("証明書検証用公開鍵（署名検証用）による署名検証用公開鍵証明書の検証に失敗", ResultCode.OTHER_ERROR);
                }
            }
        }


        /// <summary>
        /// 署名検証用公開鍵証明書による内部認証用公開鍵の検証
        /// </summary>
        /// <param name="signatureVerificationDto">SignatureVerificationDTO</param>
        /// <param name="internalAuthDto">InternalAuthDTO</param>
        private static void VerifyInnerAuthPKey(SignatureVerificationDTO signatureVerificationDto, InternalAuthDTO internalAuthDto)
        {
            Logger.Debug("----署名検証用公開鍵証明書による内部認証用公開鍵の検証(VerifyInnerAuthPKey)----");


            // This uses the certificate key that VerifySigPKeyCert has just verified. Calling this
            // method earlier would rest on an unchecked key.
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048))
            {

                var rsaParameters = new RSAParameters
                {
                    Modulus = signatureVerificationDto.PublicKeyN,
                    Exponent = signatureVerificationDto.PublicKeyE
                };

                // The public key comes from the card's signature certificate, and the data and
                // signature come from the internal-auth DTO.
                rsaCryptoServiceProvider.ImportParameters(rsaParameters);
                // 署名検証してその結果を返す
                var result = rsaCryptoServiceProvider.VerifyHash(
                    internalAuthDto.GetSHA256Hash(),
                    CryptoConfig.MapNameToOID("SHA256"),
                    internalAuthDto.SignatureData);
                Logger.Debug(string.Format("署名検証結果={0}", result));

                // 検証できなかった場合には強制終了
                if (!result)
                {
                    throw new MKPFException("署名検証用公開鍵証明書による内部認証用公開鍵の検証に失敗", ResultCode.OTHER_ERROR);
                }
            }
        }


        /// <summary>
        /// 4情報の読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<FourInfoDTO> FourInformationRead(SmartCardConnection connection)
        {
            Logger.Debug("----4情報読み出し(Read4Information)----");
            {
                // 4情報選択
                Logger.Debug("4情報選択");
                // Selects the four-info file. The returned DTO exposes Name, Address, Birthday and
                // Sex as raw bytes.
                var result = await connection.TransceiveAsync(new CommandReadFourInfo());
                if (!result.Succeeded)
                {
                    throw new MKPFException("4情報選択に失敗", ResultCode.OTHER_ERROR);
                }

            }

            {
                // 4情報読み出し
                Logger.Debug("4情報読み出し");
                // Read4Information later decodes these bytes as UTF-8.
                return await FourInfoDTO.ReadFromCard(connection);
            }
        }


        /// <summary>
        /// 個人番号・4情報署名の読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<MyNumberDTO> ReadMynumberInformation(SmartCardConnection connection)
        {
            Logger.Debug("----個人番号・4情報署名読み出し(Read4InformationSig)----");
            {
                // 個人番号・4情報署名選択
                Logger.Debug("個人番号・4情報署名選択");
                // Selects the file holding the personal number and its signature.
                var result = await connection.TransceiveAsync(new CommandReadMyNumber());
                if (!result.Succeeded)
                {
                    throw new MKPFException("個人番号・4情報署名選択に失敗", ResultCode.OTHER_ERROR);
                }
            }

            {
                //個人番号・4情報署名読み出し
                Logger.Debug("個人番号・4情報署名読み出し");
                // The DTO supplies both the SHA-256 digest input and the signature data used by
                // Verify4InformationSig.
                var myNumberDto = await MyNumberDTO.ReadFromCard(connection);
                Logger.Debug($"個人番号・4情報署名DTO： {myNumberDto}");
                return myNumberDto;
            }
        }


        /// <summary>
        /// 署名検証用公開鍵による署名データの検証
        /// </summary>
        /// <param name="signatureVerificationDto">SignatureVerificationDTO</param>
        /// <param name="myNumberDto">MyNumberDTO</param>
        private static void Verify4InformationSig(SignatureVerificationDTO signatureVerificationDto, MyNumberDTO myNumberDto)
        {
            Logger.Debug("----署名検証用公開鍵による署名データの検証(Verify4InformationSig)----");


            // Uses the same certificate key as VerifyInnerAuthPKey, this time applied to the
            // personal-number DTO's digest and signature.
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048))
            {

                var rsaParameters = new RSAParameters
                {
                    Modulus = signatureVerificationDto.PublicKeyN,
                    Exponent = signatureVerificationDto.PublicKeyE
                };

                // A mismatch between the card's data and its signature makes VerifyHash return
                // false, and the method throws below.
                rsaCryptoServiceProvider.ImportParameters(rsaParameters);
                // 署名検証してその結果を返す
                var result = rsaCryptoServiceProvider.VerifyHash(
                    myNumberDto.GetSHA256Hash(),
                    CryptoConfig.MapNameToOID("SHA256"),
                    myNumberDto.SignatureData);
                Logger.Debug(string.Format("署名検証結果={0}", result));

                // 検証できなかった場合には強制終了
                if (!result)
                {
                    throw new MKPFException("署名検証用公開鍵による署名データの検証に失敗", ResultCode.OTHER_ERROR);
                }
            }
        }


        /// <summary>
        /// 内部認証
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        /// <param name="internalAuthDto">InternalAuthDTO</param>
        private async System.Threading.Tasks.Task VerifyInner(SmartCardConnection connection, InternalAuthDTO internalAuthDto)
        {
            Logger.Debug("----内部認証(VerifyInner)----");
            // ハッシュ化乱数の作成
            var randValues = new byte[32];
            using (var rng = new RNGCryptoServiceProvider())
            {
                rng.GetBytes(randValues);
            }

            byte[] hashRand;
            // SHA-256 turns the 32 random bytes into a 32-byte digest. That digest is what the
            // card signs and what is checked below.
            using (var provider = new SHA256CryptoServiceProvider())
            {
                hashRand = provider.ComputeHash(randValues);
            }

            Logger.Debug($"ハッシュ化乱数({hashRand.Length})\t{BitConverter.ToString(hashRand)}");

            // 内部認証に送る用のデータ作成（「3031300D060960864801650304020105000420」+ ハッシュ化乱数）
            byte[] prefixRand = { 0x30, 0x31, 0x30, 0x0d, 0x06, 0x09, 0x60, 0x86, 0x48, 0x01, 0x65, 0x03, 0x04, 0x02, 0x01, 0x05, 0x00, 0x04, 0x20 };
            // The buffer is the 19-byte prefix followed by the 32-byte digest, 19 + 32 = 51 bytes
            // in total. Array.Copy fills it in that order.
            var authCode = new byte[prefixRand.Length + hashRand.Length];
            Array.Copy(prefixRand, 0, authCode, 0, prefixRand.Length);
            Array.Copy(hashRand, 0, authCode, prefixRand.Length, hashRand.Length);

            Logger.Debug($"内部認証コード({authCode.Length})\t{BitConverter.ToString(authCode)}");

            // 内部認証
            var innerAuthResponse = await connection.TransceiveAsync(new CommandInternalAuth(authCode));
            // A failing status stops the run here, before any signature check.
            if (!innerAuthResponse.Succeeded)
            {
                throw new MKPFException("内部認証に失敗", ResultCode.OTHER_ERROR);
            }

            // The response is checked against hashRand with the internal-auth public key. It
            // passes only if the card holds the private key that matches the chain-verified key.
            using (var rsaCryptoServiceProvider = new RSACryptoServiceProvider(2048))
            {

                var rsaParameters = new RSAParameters
                {
                    Modulus = internalAuthDto.PublicKeyN,
                    Exponent = internalAuthDto.PublicKeyE
                };

                rsaCryptoServiceProvider.ImportParameters(rsaParameters);
                // 署名検証してその結果を返す
                var result = rsaCryptoServiceProvider.VerifyHash(
                    hashRand,
                    CryptoConfig.MapNameToOID("SHA256"),
                    innerAuthResponse.ResponseData);

                Logger.Debug(string.Format("署名検証結果={0}", result));

                // 検証できなかった場合には強制終了
                if (!result)
                {
                    throw new MKPFException("内部認証の署名検証に失敗", ResultCode.OTHER_ERROR);
                }
            }

        }


        /// <summary>
        /// カードリーダデバイスの検索
        /// </summary>
        /// <returns>カードリーダのデバイス情報一覧(スマートカード非対応の場合はnull)</returns>
        private async System.Threading.Tasks.Task<DeviceInformationCollection> FindCardreader()
        {
            // When the smart card type is missing on this platform, null is returned instead of
            // throwing, and Cardreader turns that into an exception.
            if (!ApiInformation.IsTypePresent("Windows.Devices.SmartCards.SmartCardConnection"))
            {
                Logger.Error("スマートカード読込をサポートしていません");
                return null;
            }

            // Enumerates devices by interface class. The result may be an empty collection, which
            // Cardreader reports as no card found.
            var devices = await DeviceInformation.FindAllAsync("System.Devices.InterfaceClassGuid:=\"{DEEBE6AD-9E01-47E2-A3B2-A66AA2C036C9}\"");
            foreach (var device in devices)
            {
                Logger.Debug("見つかったカードリーダデバイス=" + device.Name);
            }
            return devices;
        }


        /// <summary>
        /// JPKIAPのセレクト
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task JpkiApSelect(SmartCardConnection connection)
        {
            Logger.Debug("----JPKIAP選択(SelectApJpki)----");
            // The application switches here, so later selects and reads apply to the JPKI
            // application.
            var result = await connection.TransceiveAsync(new CommandSelectApJpki());
            if (!result.Succeeded)
            {
                throw new MKPFException("JPKIAP選択に失敗", ResultCode.OTHER_ERROR);
            }
        }


        /// <summary>
        /// 利用者証明用電子証明書のセレクト
        /// note: AutUserCert
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task AuthenticationUsersCertSelect(SmartCardConnection connection)
        {
            Logger.Debug("----利用者証明用電子証明書選択(SelectAuthUserCert)----");
            // Selects the user certificate file. The read in ReadAuthUserCert depends on this
            // selection.
            var result = await connection.TransceiveAsync(new CommandSelectAuthUserCert());
            if (!result.Succeeded)
            {
                throw new MKPFException("利用者証明用電子証明書選択に失敗", ResultCode.OTHER_ERROR);
            }
        }


        /// <summary>
        /// 利用者証明用電子証明書読み出し
        /// </summary>
        /// <param name="connection">スマートカードへの接続オブジェクト</param>
        private async System.Threading.Tasks.Task<AuthCertDTO> ReadAuthUserCert(SmartCardConnection connection)
        {
            Logger.Debug("----利用者証明用電子証明書読み出し(ReadAuthUserCert)----");
            // 読み出し
            var authCertDto = await AuthCertDTO.ReadFromCard(connection);
            Logger.Debug($"利用者証明用電子証明書： {authCertDto}");
            return authCertDto;
        }


        /// <summary>
        /// 認証チェック用の文字列を作成する
        /// </summary>
        /// <param name="fourInfoDto">4情報</param>
        /// <param name="authCertDto">利用者証明用電子証明書</param>
        /// <param name="randomNum">乱数文字列</param>
        /// <returns>認証チェック用の文字列</returns>
        private string CalcAuthCheckStr(FourInfoDTO fourInfoDto, AuthCertDTO authCertDto, string randomNum)
        {
            // ハッシュキー
            var key = Encoding.UTF8.GetBytes(Keyword);

            // The HMAC key is the UTF-8 bytes of Keyword. The message is the name, address,
            // birthday and sex decoded as UTF-8, then the certificate hex, then randomNum, joined
            // in that order with no separators.
            var target = Encoding.UTF8.GetString(fourInfoDto.Name)
                         + Encoding.UTF8.GetString(fourInfoDto.Address)
                         + Encoding.UTF8.GetString(fourInfoDto.Birthday)
                         + Encoding.UTF8.GetString(fourInfoDto.Sex)
                         + authCertDto.GetAllDataHex()
                         + randomNum;

            // ハッシュ対象

            var targetBytes = Encoding.UTF8.GetBytes(target);

            // HMAC-SHA256 always yields 32 bytes, whatever the input length, including an empty
            // randomNum.
            using (var hmac = new HMACSHA256(key))
            {
                // BitConverter gives uppercase pairs joined by dashes, and the dashes are removed.
                // For example, bytes 0x0A 0xFF become "0A-FF" and then "0AFF", so the full result
                // is 64 hex characters.
                return BitConverter.ToString(
                        hmac.ComputeHash(targetBytes))
                        .ToUpper().Replace("-", "");
            }
        }
    }
}
