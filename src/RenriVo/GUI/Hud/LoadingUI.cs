/*
 * Drives the loading screen's progress bar, tip text and connection badge. Init sets the slider
 * from a starting percentage, picks a tip key when none is held, and shows or hides the status and
 * progress bar objects. SetProgress stores a target percentage. StartProgress then writes it to
 * the slider, moves loadingBarImage to the end of the filled bar and prints the rounded percent.
 * _textTip carries over between calls and is replaced only when empty or when a progress of
 * exactly 100 arrives. OnDisable zeroes the slider and its label so the next showing starts empty.
 */
using UnityEngine;

using RenriVo.Base;
using RenriVo.Controller;

namespace RenriVo.GUI.Hud
{
    public class LoadingUI : MonoBehaviour
    {
        public UITexture loadingBarImage;
        public UISlider uiSlider;
        public UILabel labelProgress;
        public UILabel labelTip;
        public GameObject StatusGo;
        public GameObject ProgressbarGo;
        public UISprite connectionStatusImage;
        public GameObject betaGo;
        public bool destroyWhenDeactive = false;

        /// <summary>
        /// Starts at 1 and keeps its last successful read whenever town hall data is missing.
        /// </summary>
        private int _currentTownhallLevel = 1;
        private NguiController.LoadingType _loadingType = NguiController.LoadingType.NONE;
        /// <summary>
        /// Measured in percent, 0 to 100. StartProgress scales it by 0.01 and clamps it.
        /// </summary>
        private float _targetValue = 0f;
        /// <summary>
        /// Holds a localization key, not display text; it is resolved through LocalizationTable
        /// whenever no explicit text is passed.
        /// </summary>
        private string _textTip;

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
        public void Init( NguiController.LoadingType loadingType, string text = "", int percentage = 0, bool showProgressbar = true)
        {
            _loadingType = loadingType;

            _targetValue = 0f;
            // The percentage is scaled to the slider's 0–1 range, so 40 becomes 0.4. labelProgress
            // is not rewritten from this value.
            uiSlider.sliderValue = (float)percentage * 0.01f;

            // A tip is drawn only when none is held, so repeated Init calls keep showing the same
            // tip.
            if ( string.IsNullOrEmpty( _textTip ) ) {
                ChangeLoadingTip();
            }

            if ( string.IsNullOrEmpty( text ) ) { 
                text = LocalizationSystem.LocalizationTable.instance.GetString ( _textTip );
            }

            if ( labelTip != null ) {
                labelTip.text = text;
            }

            // Only a label showing exactly "100%" is reset; any other leftover value stays until
            // StartProgress runs.
            if ( labelProgress.text == "100%" ) { 
                labelProgress.text = "0%";
            }

            UpdateConnectionStatusUI();

            if ( showProgressbar ) { 
                SetActiveProgressbarGo( true );
            }
            else { 
                SetActiveProgressbarGo( false );
            }

            if( percentage == 0 ) {
                // Resfresh Panel
                GetComponent < UIPanel > ().Refresh();
            }
            if( betaGo != null ) {
                betaGo.SetActive( false );
            }
            if ( loadingBarImage != null && uiSlider != null)
            {
                // Places the image at the foreground's x position without adding its width,
                // whereas StartProgress adds localScale.x to reach the filled end.
                loadingBarImage.transform.localPosition = new Vector3( uiSlider.foreground.localPosition.x, loadingBarImage.transform.localPosition.y, loadingBarImage.transform.localPosition.z );
            }
        }

        public void SetActiveProgressbarGo( bool active )
        {
            if( ProgressbarGo != null ) { 
                ProgressbarGo.SetActive( active );
            }
        }

        void UpdateConnectionStatusUI()
        {
            if( StatusGo != null ) {
                // On the Facebook canvas market type the connection badge is always hidden, before
                // any first-loading check.
                if( AssistantSystem.J.JWWW.instance.myIni.marketType == AssistantSystem.J.JWWW.MyIni.MarketType.FACEBOOK_CANVAS ) {
                    StatusGo.SetActive( false );
                    return;
                }
                // The badge appears only during the first load. For a connection that is neither
                // 3G nor WiFi, the sprite keeps whatever name it already had, but the badge is
                // still shown.
                if( Main.instance.isFirstLoading ) {
                    if( RenriVoUtility.GetConnectionStatus() == (int)RenriVoUtility.ConnectionType.T3G ) {
                        connectionStatusImage.spriteName = "Loading_3g";
                    }
                    else if( RenriVoUtility.GetConnectionStatus() == (int)RenriVoUtility.ConnectionType.WIFI ) {
                        connectionStatusImage.spriteName = "Loading_wifi";
                    }
                    StatusGo.SetActive( true );
                }
                else {
                    StatusGo.SetActive( false );
                }
            }
        }

        void ChangeLoadingTip()
        {
            // Both playerData and its cached town hall must exist before the level is read;
            // otherwise the previous level is used for tip selection.
            if ( Main.instance.myPlayerDataManager.playerData != null && Main.instance.myPlayerDataManager.playerData.bgData.cachedBgTownHall != null ) {
                _currentTownhallLevel = Main.instance.myPlayerDataManager.playerData.bgData.GetTownHallLevel();
            }
            // Without a tip table, _textTip keeps its previous key.
            if ( LoadingTipTable.instance != null ) {
                _textTip = LoadingTipTable.instance.GetRandomTip( _currentTownhallLevel );
            }
        }

        public void SetProgress( NguiController.LoadingType loadingType, string text, float progressValue )
        {
            _loadingType = loadingType;

            UpdateConnectionStatusUI();
            SetActiveProgressbarGo( true );

            if ( string.IsNullOrEmpty( text ) ) { 
                text = LocalizationSystem.LocalizationTable.instance.GetString ( _textTip );
            }

            if ( labelTip != null ) {
                labelTip.text = text;
            }
            _targetValue = progressValue;

            // The new tip is drawn after this call's text has already been resolved, so it first
            // appears on the next Init or SetProgress. Only an exact 100 triggers it.
            if ( progressValue == 100f ) {
                ChangeLoadingTip();
            }
            StartProgress();
        }

        public void StartProgress()
        {
            // For example, a target of 37.6 gives 0.376; a target of 150 clamps to 1.
            uiSlider.sliderValue = Mathf.Clamp01( _targetValue * 0.01f );
            float pos = 0f;
            if ( uiSlider.foreground != null ) { 
                // Adding the foreground's x scale to its x position gives the end of the filled
                // part. A position of -100 with a scale of 200 puts the image at 100.
                pos = uiSlider.foreground.localPosition.x + uiSlider.foreground.localScale.x;
            }
            if ( loadingBarImage != null ){
                loadingBarImage.transform.localPosition = new Vector3( pos, loadingBarImage.transform.localPosition.y, loadingBarImage.transform.localPosition.z );
            }
            // The label reflects the clamped slider value, so 0.376 displays as "38%" and a target
            // of 150 displays as "100%".
            int curPercent = Mathf.RoundToInt ( uiSlider.sliderValue * 100f );
            if ( labelProgress != null ) {
                labelProgress.text = curPercent.ToString() + "%";
            }
        }

        void OnDisable() {

            _targetValue = 0f;
            uiSlider.sliderValue = 0f;
            labelProgress.text = "0%";
        }
    }
}
