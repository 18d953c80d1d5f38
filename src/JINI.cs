/*
 * Static configuration: compiled-in client version numbers and a CURRENTH string, server-supplied
 * minimum version and status, and base URLs for the DB and FTP services chosen by an environment
 * enum.
 */
using UnityEngine;

namespace RenriVo.AssistantSystem.J;

internal class JINI
{
    public class ClientInfo
    {
        public const string CURRENTH = "YOUR_CLIENT_HASH";
        /// <summary>
        /// Compile-time constants are inlined into callers, so changing them requires rebuilding
        /// those callers.
        /// </summary>
        public const int VERSION_MAJOR = 1;
        public const int VERSION_MINOR = 1;
        public const int VERSION_BUILD = 1;
    }

    public class ServerInfo
    {
        /// <summary>
        /// Static and settable from anywhere; these hold 0 and null until assigned.
        /// </summary>
        public static int MinimumClientVersionMajor { get; set; }
        public static int MinimumClientVersionMinor { get; set; }
        public static int MinimumClientVersionBuild { get; set; }
        public static string Status { get; set; }
    }

	public class Path
	{
        enum EConnectURL
        {
            LOCALHOST,
            QA,
            RELEASE
        }
		private const string ConnectURL_DB_Localhost							= @"http://203.0.113.10:10002/RenriVo/";
		private const string ConnectURL_DB_QA									= @"http://203.0.113.10:10002/RenriVo/";
		private const string ConnectURL_DB_RELEASE								= @"http://203.0.113.10:10002/RenriVo/";

		private const string ConnectURL_FTP_Localhost							= @"http://203.0.113.10:10002/RenriVoFTP/";
		private const string ConnectURL_FTP_QA									= @"http://203.0.113.10:10002/RenriVoFTP/";
		private const string ConnectURL_FTP_RELEASE								= @"http://203.0.113.10:10002/RenriVoFTP/";

        /// <summary>
        /// Both selectors are fixed at QA, so the getters return the QA constants; switching
        /// environment means changing these fields.
        /// </summary>
        private static EConnectURL DB_ConnectURL = EConnectURL.QA;
        private static EConnectURL FTP_ConnectURL = EConnectURL.QA;

		public static string ConnectURL_DB
		{
			get
			{
				string URL;
				switch (DB_ConnectURL)
				{
				case EConnectURL.LOCALHOST:												URL = ConnectURL_DB_Localhost; break;
				case EConnectURL.QA:													URL = ConnectURL_DB_QA; break;
				case EConnectURL.RELEASE:												URL = ConnectURL_DB_RELEASE; break;
				// Reached only by a value outside the three named members, giving an empty string.
				default:																URL = string.Empty; break;
				}
				return URL;
			}
		}

		public static string ConnectURL_FTP
		{
			get
			{
				string URL;
				switch (FTP_ConnectURL)
				{
				case EConnectURL.LOCALHOST:												URL = ConnectURL_FTP_Localhost; break;
				case EConnectURL.QA:													URL = ConnectURL_FTP_QA; break;
				case EConnectURL.RELEASE:												URL = ConnectURL_FTP_RELEASE; break;
				default:																URL = string.Empty; break;
				}
				return URL;
			}
		}
	}
}
