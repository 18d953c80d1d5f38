/*
 * Fetches the service's state from the address in myIni and turns it into systemMessageResult and
 * the fields below. GetServerMessage runs ReadServerMessage as a coroutine on the JWWW instance.
 * That coroutine waits for the transfer and has CheckServerMessage reject a failed or empty reply.
 * It then decodes the body and passes its "data" object to Read, which fills the fields and picks
 * the result from status and the client's bundleVersion through CompareVersion. The callback runs
 * last, after the transfer is disposed, with null on success or an error text.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using MiniJSON;

using RenriVo.AssistantSystem.J.JInOut;

namespace RenriVo.AssistantSystem.J
{
    public partial class JWWW
    {
        /// <summary>
        /// The service's state, read at start-up from myIni.serverInfoURL. The reply body is encoded
        /// as Encoder does, and is the JSON {"data": {...}} whose entries have the names of the fields
        /// below, plus "status" (ONLIVE, SERVER_REG_CHECK, SERVER_EMG_CHECK or SERVER_TMP_CHECK) and
        /// "minVersion": a bundleVersion below minVersion must update, one below curVersion is asked to.
        /// </summary>
        public class ServerMessage
        {
            /// <summary>
            /// Read copies a status other than ONLIVE as it stands, so the server may send any of
            /// these names. NEED_FORCE_UPDATE and NEED_RECOMMEND_UPDATE come from the version
            /// checks, and HTTP_ERROR and RESULT_ERROR come from a failed read.
            /// </summary>
            public enum ServerMessageResultType
            {
                ONLIVE,
                NEED_FORCE_UPDATE,
                NEED_RECOMMEND_UPDATE,
                RESULT_ERROR,
                HTTP_ERROR,
                SERVER_REG_CHECK,
                SERVER_EMG_CHECK,
                SERVER_TMP_CHECK,
            }

            /// <summary>
            /// Starts as ONLIVE, the enum's zero value, so check isInit before trusting it; a
            /// failed read sets it without setting isInit.
            /// </summary>
            public ServerMessageResultType systemMessageResult;
            /// <summary>
            /// True once a server message has been read.
            /// </summary>
            public bool isInit;

            /// <summary>
            /// Filled by Read from the like-named entries of "data"; a read that fails before Read,
            /// or whose status does not parse, leaves them as they were.
            /// </summary>
            public string gameServerUrl = string.Empty;
            public string curVersion = string.Empty;
            public string marketUrl = string.Empty;
            public string detailUrl = string.Empty;
            public long endTimestamp;
            public bool isStandby;
            public string alarmMessageTextKr = string.Empty;
            public string alarmMessageTextEng = string.Empty;
            public bool alarmPopupQuitFlag;

            public bool couponFlag;
            public bool reviewFlag;
            public bool reviewRewardFlag;
            public bool recommendFlag;
            public bool tapjoyFlag;
            public bool useVideoRecordFlag;

            public bool isDetailUrlExist { get { return !string.IsNullOrEmpty(detailUrl); } }

            public bool isAlarmExist { get { return !string.IsNullOrEmpty(alarmMessageTextKr) || !string.IsNullOrEmpty(alarmMessageTextEng); } }

            /// <summary>
            /// Reads the server message, then calls back with null, or with what went wrong.
            /// </summary>
            public void GetServerMessage(DelegateCallback<string> callback)
            {
                instance.StartCoroutine(ReadServerMessage(callback));
            }

            private IEnumerator ReadServerMessage(DelegateCallback<string> callback)
            {
                WWW www = new WWW(instance.myIni.serverInfoURL);
                while (!www.isDone)
                {
                    yield return null;
                }

                string errorMsg = null;
                if (!CheckServerMessage(ref www, true))
                {
                    // A reply with no transfer error but an empty decoded body has no error text,
                    // hence the fallback.
                    errorMsg = www.error ?? "The server message could not be read.";
                }
                else
                {
                    // The body is decoded a second time here; a top level that is not a JSON
                    // object, or that lacks a "data" object, ends as RESULT_ERROR.
                    Dictionary<string, object> json = Json.Deserialize(Encoder.Decode(www.text.Trim())) as Dictionary<string, object>;
                    Dictionary<string, object> data = json == null ? null : json.GetObject("data") as Dictionary<string, object>;
                    if (data == null || !Read(data))
                    {
                        systemMessageResult = ServerMessageResultType.RESULT_ERROR;
                        errorMsg = "The server message is not readable.";
                    }
                }
                // Disposed before the callback, so the callback reads the fields, not the
                // transfer.
                www.Dispose();

                if (callback != null)
                {
                    callback(errorMsg);
                }
            }

            private bool Read(Dictionary<string, object> data)
            {
                ServerMessageResultType status;
                // A status that names no member fails here before any field changes; Enum.TryParse
                // is case-sensitive and also accepts a member's number.
                if (!Enum.TryParse(data.GetString("status"), out status))
                {
                    return false;
                }

                gameServerUrl = data.GetString("gameServerUrl");
                curVersion = data.GetString("curVersion");
                marketUrl = data.GetString("marketUrl");
                detailUrl = data.GetString("detailUrl");
                endTimestamp = data.GetLong("endTimestamp");
                isStandby = data.GetBool("isStandby");
                alarmMessageTextKr = data.GetString("alarmMessageTextKr");
                alarmMessageTextEng = data.GetString("alarmMessageTextEng");
                alarmPopupQuitFlag = data.GetBool("alarmPopupQuitFlag");
                couponFlag = data.GetBool("couponFlag");
                reviewFlag = data.GetBool("reviewFlag");
                reviewRewardFlag = data.GetBool("reviewRewardFlag");
                recommendFlag = data.GetBool("recommendFlag");
                tapjoyFlag = data.GetBool("tapjoyFlag");
                useVideoRecordFlag = data.GetBool("useVideoRecordFlag");

                // Example: bundleVersion "1.2.0" against minVersion "1.3" compares 1 with 1, then
                // 2 with 3, giving NEED_FORCE_UPDATE. Against minVersion "1.2" it ties, because
                // the missing third part counts as 0, and curVersion "1.2.1" then gives
                // NEED_RECOMMEND_UPDATE.
                string clientVersion = instance.myIni.bundleVersion;
                if (status != ServerMessageResultType.ONLIVE)
                {
                    systemMessageResult = status;
                }
                else if (CompareVersion(clientVersion, data.GetString("minVersion")) < 0)
                {
                    systemMessageResult = ServerMessageResultType.NEED_FORCE_UPDATE;
                }
                else if (CompareVersion(clientVersion, curVersion) < 0)
                {
                    systemMessageResult = ServerMessageResultType.NEED_RECOMMEND_UPDATE;
                }
                else
                {
                    systemMessageResult = ServerMessageResultType.ONLIVE;
                }
                isInit = true;
                return true;
            }

            /// <summary>
            /// Whether a reply from a server message address arrived and holds an encoded body. When it
            /// did not and setResult is true, systemMessageResult tells why (HTTP_ERROR or RESULT_ERROR).
            /// </summary>
            public bool CheckServerMessage(ref WWW www, bool setResult)
            {
                ServerMessageResultType result;
                // The transfer error is checked first, so a failed transfer is HTTP_ERROR whatever
                // its body holds.
                if (www.error != null)
                {
                    result = ServerMessageResultType.HTTP_ERROR;
                }
                else if (string.IsNullOrEmpty(Encoder.Decode(www.text.Trim())))
                {
                    result = ServerMessageResultType.RESULT_ERROR;
                }
                else
                {
                    return true;
                }

                if (setResult)
                {
                    systemMessageResult = result;
                }
                return false;
            }

            /// <summary>
            /// Compares dotted versions part by part as numbers ("1.10" is above "1.9"); a missing or
            /// unreadable part counts as 0, and an empty version is below none.
            /// </summary>
            private static int CompareVersion(string a, string b)
            {
                // Either side empty counts as equal, which lets an empty client or server version
                // pass both update checks.
                if (string.IsNullOrEmpty(a) || string.IsNullOrEmpty(b))
                {
                    return 0;
                }
                string[] partsA = a.Split('.');
                string[] partsB = b.Split('.');
                for (int i = 0; i < Math.Max(partsA.Length, partsB.Length); i++)
                {
                    int numberA = 0;
                    int numberB = 0;
                    // TryParse leaves 0 in its out value on failure, so "1.x" reads as 1.0.
                    if (i < partsA.Length) int.TryParse(partsA[i], out numberA);
                    if (i < partsB.Length) int.TryParse(partsB[i], out numberB);
                    if (numberA != numberB)
                    {
                        return numberA.CompareTo(numberB);
                    }
                }
                return 0;
            }
        }
    }
}
