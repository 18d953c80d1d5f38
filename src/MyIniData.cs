/*
 * A Unity asset of client start-up settings: server info source and list, default language, guest
 * and enemy identifiers, asset download options, logging, low-spec mode, bundle identity, market
 * type and per-platform cache sizes. Initializers give a new asset's starting values.
 */
using UnityEngine;
using System.Collections.Generic;
using JWWW;
using LocalizationSystem;

public class MyIniData : ScriptableObject
{
    public string serverInfoURL;
    public List<MyIni.ServerInfo> serverInfoList;
    public int serverInfoURLIndex;
    public LocalizationTable.LanguageCodeType defaultLanguageCode;
    public bool useStatistic;
    public bool useGuestId;
    public string guestId;
    public bool useEnemyUID;
    public long enemyUID;

    public bool downloadAssets;
    public string assetRVDUrl;
    public bool clearDownloadCache;
    public string replayUrl;

    public bool displayLogs;
    public bool lowSpec;

    public string bundleId = string.Empty;
    public string bundleVersion = string.Empty;
    public MyIni.MarketType marketType = MyIni.MarketType.EDITOR;

    public int cacheSizeForAndroid = 320;
    public int cacheSizeForApple = 220;
    public int cacheSizeForWeb = 500;
}
