/*
 * MonoBehaviour holding Inspector-assigned prefab references for manager and service objects, one
 * field per system such as networking, purchases, ads, tracking and logging. Nothing in this class
 * instantiates them.
 */
using UnityEngine;

namespace RenriVo.Manager;

public class Managers : MonoBehaviour {
    public GameObject whiteInOutPrefab;
    public GameObject eventManagerPrefab;
    public GameObject networkSystemPrefab;
    public GameObject pluginManagerPrefab;
    public GameObject iapManagerPrefab;
    public GameObject tapjoyPrefab;
    public GameObject everyPlayPrefab;
    public GameObject helpShiftPrefab;
    public GameObject baseSystemPrefab;
    public GameObject tileRefreshManagerPrefab;
    public GameObject gameServiceManagerPrefab;
    public GameObject externalLoggerPrefab;
    public GameObject appsFlyerTrackerCallbacksPrefab;
    public GameObject adMobManagerPrefab;
    public GameObject automationManagerPrefab;
}
