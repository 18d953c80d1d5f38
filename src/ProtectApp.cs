/*
 * Android-only integrity helpers that call into the Java runtime. GetApkSignatureHashString
 * formats a signing certificate's hash code in hex. Other members hash classes.dex from inside the
 * APK with MD5 and the libunity.so native library with SHA-1.
 */
using UnityEngine;
using System.Collections;
using System.IO;
using System.Security.Cryptography;
using System.Text;

public class ProtectApp {
	void CheckScriptDll() {
	}

	public static string GetApkSignatureHashString() {
		string strResult = string.Empty;
		AndroidJavaClass msgActivity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject context = msgActivity.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject pm = context.Call<AndroidJavaObject>("getPackageManager");
		string packageName = context.Call<string>("getPackageName");   
		// 64 is PackageManager.GET_SIGNATURES, which makes getPackageInfo fill the signatures
		// array.
		int GET_SIGNATURES = 64;
		AndroidJavaObject pInfo = pm.Call<AndroidJavaObject>("getPackageInfo", packageName, GET_SIGNATURES);
		AndroidJavaObject[] signatures = pInfo.Get<AndroidJavaObject[]>("signatures");

		// Each pass overwrites strResult, so the result is the uppercase hex of the last
		// signature's hashCode, or empty when there are none. A negative Java hash prints as two's
		// complement, so -1 becomes FFFFFFFF.
		for(int i=0; i<signatures.Length; ++i) {
			strResult = signatures[i].Call<int>("hashCode").ToString("X");
		}

		return strResult;
	}

	IEnumerator CheckChangesDex() {
		string urlScheme = "jar:file://";
		string apkPath = Application.dataPath;
		string seperator = "!/";
		string entry = "classes.dex";
		string url = urlScheme + apkPath + seperator + entry;
		
		WWW www = new WWW (url);
		yield return www;
		
		MD5 md5Hash = MD5.Create();
		byte[] hash = md5Hash.ComputeHash(www.bytes);
		StringBuilder sb = new StringBuilder();
		for (int i=0; i < hash.Length; i++) {
			// "x2" writes two lowercase hex digits per byte, so the 16-byte MD5 becomes 32
			// characters.
			sb.Append(hash[i].ToString("x2"));
		}
	}

	bool CheckChangeNative() {
		AndroidJavaClass msgActivity = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject context = msgActivity.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject jAppInfo = context.Call<AndroidJavaObject>("getApplicationInfo");
		string strNativeLibraryDir = jAppInfo.Get<string>("nativeLibraryDir");
		string fPath = Path.Combine(strNativeLibraryDir,"libunity.so");
		
		// The whole library file is streamed through SHA-1, whose 20-byte hash becomes 40 hex
		// characters. A missing file makes the FileStream constructor throw.
		FileStream fs = new FileStream(fPath, FileMode.Open, FileAccess.Read);
		SHA1CryptoServiceProvider SHA = new SHA1CryptoServiceProvider();
		byte[] arrHashBytes = SHA.ComputeHash(fs);
		fs.Close();
		StringBuilder builder = new StringBuilder();
		for(int i=0; i < arrHashBytes.Length; i++) {
			builder.Append(arrHashBytes[i].ToString("x2"));
		}
		
		return true;
	}
}
