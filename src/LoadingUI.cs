/*
 * Drives the loading screen: a progress slider with a marker image that follows its end, a
 * percentage label, a loading tip and a connection-status panel. Init resets the bar for a new
 * load and picks a tip if none is cached. SetProgress then sets a 0–100 target, and StartProgress
 * jumps the slider straight to it. A new random tip is chosen when progress reaches exactly 100,
 * and OnDisable zeroes the bar.
 */
using UnityEngine;

public class LoadingUI : MonoBehaviour
{
    public UITexture loadingBarImage;
    public UISlider uiSlider;
    public UILabel labelProgress;	//  Loading %
    public UILabel labelTip;	//  Loading tip
    public GameObject StatusGo;
    public GameObject ProgressbarGo;

    public UISprite connectionStatusImage;

    public GameObject betaGo;
    private float _targetValue;
    /// <summary>
    /// Progress in percent; StartProgress scales it by 0.01 and clamps the result to 0–1.
    /// </summary>
    public float targetValue
    {
        get
        {
            return _targetValue;
        }
        set
        {
            _targetValue = value;
        }
    }

    private string _textTip;
    /// <summary>
    /// The town hall level picks the tip and stays 1 until player data with a cached town hall is
    /// available.
    /// </summary>
    private int _currentTownhallLevel = 1;
    private NguiController.LoadingType _loadingType = NguiController.LoadingType.NONE;

    //  Loading Progress  bar initial
    public void Init(NguiController.LoadingType loadingType, string text = "", int percentage = 0, bool showProgressbar = true)
    {
        // Clears the target so a previous load's progress is not carried over.
        _loadingType = loadingType;
        _targetValue = 0;

        //  Loading progress
        uiSlider.sliderValue = ((float)percentage) * 0.01f;

        //  Loading tip
        if (string.IsNullOrEmpty(_textTip))
            ChangeLoadingTip();

        // An empty text argument falls back to the cached tip key, translated through the
        // localization table.
        if (string.IsNullOrEmpty(text))
            text = LocalizationSystem.LocalizationTable.instance.GetString(_textTip);

        labelTip.text = text;

        // A label left at 100% from the previous load is reset; any other value stays until
        // StartProgress runs.
        if (labelProgress.text == "100%")
            labelProgress.text = "0%";

        UpdateConnectionStatusUI();

        if (showProgressbar)
            SetActiveProgressbarGo(true);
        else
            SetActiveProgressbarGo(false);

        // The panel refresh is forced only for a fresh start at 0%.
        if (percentage == 0)
            GetComponent<UIPanel>().Refresh();

        // The beta marker is shown only for the FACEBOOK_CANVAS market type.
        if (null != betaGo)
            betaGo.SetActive(JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS);

        // Places the marker at the foreground's x, the point from which StartProgress later
        // offsets it by the foreground's x scale.
        if (null != loadingBarImage && null != uiSlider)
            loadingBarImage.transform.localPosition = new Vector3(uiSlider.foreground.localPosition.x, loadingBarImage.transform.localPosition.y, loadingBarImage.transform.localPosition.z);

    }

    /// <summary>
    /// Shows the status panel only on the first load outside FACEBOOK_CANVAS. Connection status 1
    /// and 2 select different sprites; any other value keeps the previous sprite.
    /// </summary>
    private void UpdateConnectionStatusUI()
    {
        if (StatusGo != null)
        {
          if (JWWW.instance.myIni.marketType == JWWW.MyIni.MarketType.FACEBOOK_CANVAS)
          {
              StatusGo.SetActive(false);
              return;
          }

          if (Main.instance.isFirstLoading)
          {
          if (RenriVo.Base.RenriVoUtility.GetConnectionStatus() == 1)
            {
              connectionStatusImage.spriteName = "Loading_3g";
            }
          else if (RenriVo.Base.RenriVoUtility.GetConnectionStatus() == 2)
            {
              connectionStatusImage.spriteName = "Loading_wifi";
            }
          StatusGo.SetActive(true);
          }
          else
          {
            StatusGo.SetActive(false);
          }
        }
    }

    /// <summary>
    /// Stores a tip key, not display text, and callers translate it. If LoadingTipTable is absent,
    /// the old key is kept.
    /// </summary>
    private void ChangeLoadingTip()
    {
        if (Main.instance.myPlayerDataManager.playerData != null && Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall != null)
        {
            _currentTownhallLevel = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel();
        }

        if (LoadingTipTable.instance != null)
        {
            _textTip = LoadingTipTable.instance.GetRandomTip(_currentTownhallLevel);
        }
    }

    public void SetProgress(NguiController.LoadingType loadingType, string text, float progressValue)
    {
        _loadingType = loadingType;

        UpdateConnectionStatusUI();
        SetActiveProgressbarGo(true);

        if (string.IsNullOrEmpty(text))
            text = LocalizationSystem.LocalizationTable.instance.GetString(_textTip);

        if (null != labelTip)
            labelTip.text = text;

        this._targetValue = progressValue;

        // Reaching exactly 100 picks a fresh tip for the next load; the label above already shows
        // the old one.
        if (progressValue == 100f)
            ChangeLoadingTip();

        StartProgress();
    }

    public void StartProgress()
    {
        // E.g. target 57.4 → slider 0.574; targets above 100 clamp to 1 and negative ones to 0.
        uiSlider.sliderValue = Mathf.Clamp01(this._targetValue * 0.01f);

        // The marker x is the foreground's x plus its x scale, so it sits at the filled end;
        // without a foreground it goes to 0.
        float fX = 0f;
        if (null != uiSlider.foreground)
            fX = uiSlider.foreground.localPosition.x + uiSlider.foreground.localScale.x;

		if(null != loadingBarImage)
			loadingBarImage.transform.localPosition = new Vector3(fX, loadingBarImage.transform.localPosition.y, loadingBarImage.transform.localPosition.z);

        // The label is rounded from the clamped slider value, so 57.4 shows "57%" and 150 shows
        // "100%".
        int iValue = Mathf.RoundToInt(uiSlider.sliderValue * 100);

        if(null != labelProgress)
            labelProgress.text = (iValue).ToString() + "%";
    }

    public void SetActiveProgressbarGo(bool active)
    {
        if (ProgressbarGo != null)
          ProgressbarGo.SetActive(active);
    }

    /// <summary>
    /// Resets target, slider and label so the next display starts at 0%.
    /// </summary>
    private void OnDisable()
    {
        _targetValue = 0;
        uiSlider.sliderValue = 0;
        labelProgress.text = "0%";
    }
}
