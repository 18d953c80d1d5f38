/*
 * Android-only helpers that fingerprint parts of the installed app through Unity's Java bridge,
 * each reaching the current activity via com.unity3d.player.UnityPlayer. CheckChangeNative hashes
 * libunity.so with SHA-1. CheckChangesDex is a coroutine that reads classes.dex out of the APK and
 * hashes it with MD5. GetApkSignatureHashString returns a hex form of the signing certificate's
 * hashCode.
 */
using RenriVo;
using System.Collections;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

namespace RenriVo.Base
{
    public class ProtectApp
    {
        // Native SO 파일 변조 방지.
        private bool CheckChangeNative()
        {
            // Get application info
            AndroidJavaClass jpPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jpPlayer.GetStatic<AndroidJavaObject>("currentActivity");
            AndroidJavaObject jAppInfo = activity.Call<AndroidJavaObject>("getApplicationInfo");
            // Get path to the shared libraries
            string libDir = jAppInfo.Get<string>("nativeLibraryDir");
            // nativeLibraryDir is the folder Android extracts the app's .so files into, so this
            // resolves the installed libunity.so.
            string libPath = System.IO.Path.Combine(libDir, "libunity.so");

            System.IO.FileStream fs = new System.IO.FileStream(libPath, System.IO.FileMode.Open, System.IO.FileAccess.Read);
            System.Security.Cryptography.SHA1CryptoServiceProvider sha = new System.Security.Cryptography.SHA1CryptoServiceProvider();
            byte[] result = sha.ComputeHash(fs);
            fs.Close();

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < result.Length; i++)
            {
                // "x2" writes each byte as two lowercase hex digits, so a 20-byte SHA-1 gives 40
                // characters.
                sb.Append(result[i].ToString("x2"));
            }
            return true;
        }

        private IEnumerator CheckChangesDex()
        {
            string urlScheme = "jar:file://";
            string apkPath = Application.dataPath;
            string seperator = "!/";
            string entry = "classes.dex";

            string url = urlScheme + apkPath + seperator + entry;

            WWW www = new WWW(url);

            // Suspends until the read finishes, so this only works when started with
            // StartCoroutine.
            yield return www;

            MD5 md5Hash = MD5.Create();
            byte[] hash = md5Hash.ComputeHash(www.bytes);
            StringBuilder sb = new StringBuilder();

            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("x2"));
            }
        }

        private void CheckScriptDll()
        {

        }

        public static string GetApkSignatureHashString()
        {
            string m_signatureHashStr = string.Empty;

            AndroidJavaClass jpPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            AndroidJavaObject activity = jpPlayer.GetStatic<AndroidJavaObject>("currentActivity");

            AndroidJavaObject pm = activity.Call<AndroidJavaObject>("getPackageManager");
            string packagename = activity.Call<string>("getPackageName");
            // Flag passed to getPackageInfo so the returned PackageInfo has its signatures array
            // filled.
            int GET_SIGNATURES = 64;

            // apk signature가져오기
            AndroidJavaObject pi = pm.Call<AndroidJavaObject>("getPackageInfo", packagename, GET_SIGNATURES);
            AndroidJavaObject[] signatures = pi.Get<AndroidJavaObject[]>("signatures");
            // Each pass overwrites the string, so only the last signature's value is returned, or
            // string.Empty if the array is empty. "X" gives uppercase hex, and a negative hashCode
            // such as -1 becomes FFFFFFFF.
            for (int i = 0; i < signatures.Length; i++)
            {
                m_signatureHashStr = signatures[i].Call<int>("hashCode").ToString("X");
            }

            return m_signatureHashStr;
        }
    }
}
