// Stand-in for the device's native side (the Android Java and iOS Objective-C plug-ins the app ships beside the
// scripts; not rebuilt). What this machine can answer is real: country from the current culture, free disk space of
// the data folder's file system, time zone from the local zone. Everything else answers as a plain device with no
// Google account, no Game Center sign-in, no push registration and no advertising id: web views show nothing and
// report closed (an agreement view reports disagree), the Facebook dialog reports failure, permission requests are
// denied, the Game Center signature comes back empty. Answers go back by object and method name, as the device does.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;

public static class GoogleNative
{
    static Action permissionGranted, permissionDenied;

    public static string GetGCMRegistrationId(string senderId) { return string.Empty; }

    public static string GetCountryCode() { return NativeDevice.CountryCode(); }

    public static long GetFreeDiskSpace() { return NativeDevice.FreeDiskSpace(); }

    public static string GetTimeZoneInfo() { return NativeDevice.TimeZoneId(); }

    public static void ShowWebviewAOS(string url, string title, string objectName, string closeMethod)
    {
        NativeDevice.Send(objectName, closeMethod, string.Empty);
    }

    public static void ShowAgreementWebView(string url, string title, string objectName, string agreeMethod, string disagreeMethod, string agreeText, string disagreeText)
    {
        NativeDevice.Send(objectName, disagreeMethod, string.Empty);
    }

    public static void ShowWebViewForFacebook(string url, string title, string redirectUrl, string objectName, string successMethod, string failMethod, string requestTag)
    {
        NativeDevice.Send(objectName, failMethod, "No web view on this device.");
    }

    public static void GetAdvertisingID(string objectName, string successMethod, string failMethod)
    {
        NativeDevice.Send(objectName, failMethod, "No advertising id on this device.");
    }

    // The request is started and answered denied through deniedMethod; that method hands the answer back with
    // CallbackPermissionDenied, which runs onDenied.
    public static bool RequestPermissionsForGooglePlay(string objectName, string grantedMethod, string deniedMethod, Action onGranted, Action onDenied)
    {
        permissionGranted = onGranted;
        permissionDenied = onDenied;
        NativeDevice.Send(objectName, deniedMethod, string.Empty);
        return true;
    }

    public static void CallbackPermissionGranted() { Answer(permissionGranted); }

    public static void CallbackPermissionDenied() { Answer(permissionDenied); }

    static void Answer(Action action)
    {
        permissionGranted = permissionDenied = null;
        if (action != null) action();
    }
}

public static class AppleNative
{
    public static void RegisterRemoteNotification() { }

    public static string GetCountryCode() { return NativeDevice.CountryCode(); }

    public static long GetFreeDiskSpace() { return NativeDevice.FreeDiskSpace(); }

    public static string GetTimeZoneInfo() { return NativeDevice.TimeZoneId(); }

    public static string GetAdvertisingID() { return string.Empty; }

    public static void ShowWebViewIOS(bool option, string url, string title, string objectName, string closeMethod)
    {
        NativeDevice.Send(objectName, closeMethod, string.Empty);
    }

    public static void ShowAgreementWebView(string url, string title, string agreeText, string disagreeText, string objectName, string agreeMethod, string disagreeMethod)
    {
        NativeDevice.Send(objectName, disagreeMethod, string.Empty);
    }

    // No player is signed in to Game Center: the signature comes back empty to the game service manager.
    public static void GenerateGameCenterVerificationSignature()
    {
        NativeDevice.Send("GameServiceManager", "ResponseGenerateGameCenterVerificationSignature", string.Empty);
    }
}

static class NativeDevice
{
    // Two-letter region of the current culture; empty when the culture names no region.
    internal static string CountryCode()
    {
        return CultureInfo.CurrentCulture.Name.Length == 0 ? string.Empty : RegionInfo.CurrentRegion.TwoLetterISORegionName;
    }

    // Bytes free to this user on the file system holding the data folder.
    internal static long FreeDiskSpace() { return new DriveInfo(Application.persistentDataPath).AvailableFreeSpace; }

    // Zone id in the IANA form ("Asia/Seoul").
    internal static string TimeZoneId()
    {
        TimeZoneInfo local = TimeZoneInfo.Local;
        string iana;
        return local.HasIanaId || !TimeZoneInfo.TryConvertWindowsIdToIanaId(local.Id, out iana) ? local.Id : iana;
    }

    // Like the device's message to the engine: calls the method by name on the named object, if both are given.
    internal static void Send(string objectName, string method, string message)
    {
        if (string.IsNullOrEmpty(objectName) || string.IsNullOrEmpty(method)) return;
        GameObject target = GameObject.Find(objectName);
        if (target == null) Debug.LogError("SendMessage: object " + objectName + " not found!");
        else target.SendMessage(method, message, SendMessageOptions.RequireReceiver);
    }
}
