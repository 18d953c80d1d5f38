/*
 * Shows, and lets the player claim, one of three collection rewards for a hero: for obtaining it,
 * for reaching max level, or for full equipment. init reads the reward state and gem count for the
 * given type from the collection object and styles the button to match that state.
 * OnClickReceiveButton claims a Possible reward once. It marks the state on the collection object,
 * creates an inbox item holding the reward, logs the action to the server and switches the row to
 * its completed look. It then refreshes the collection window's reward count and replays the
 * popup's firework effect.
 */
using UnityEngine;
using Player.Inbox;

public class HeroCollectionRewardComponent : MonoBehaviour {
    public UILabel rewardButtonLabel;
    public UILabel rewardDisableButtonLabel;
    public GameObject rewardButtonBackGround;
    public UISprite rewardBackGround;
    public UILabel gemCountLabel;
    public UILabel rewardTitleLabel;
    public UILabel rewardDescLabel;

    /// <summary>
    /// This is a local copy of the state; OnClickReceiveButton updates both it and the collection
    /// object's own state.
    /// </summary>
    private HeroCollectionObject.CompensateType _rewardType;
    private string _heroType;
    private HeroCollectionObject.CompensateState _rewardState;
    private HeroCollectionObject _heroCollectionObeject;

    public void init(HeroCollectionObject heroCollectionObeject, HeroCollectionObject.CompensateType type) {
        _heroType = heroCollectionObeject.heroType;
        _rewardType = type;
        _heroCollectionObeject = heroCollectionObeject;

        // Only the MLV branch writes the title and description, so for the other types those
        // labels keep whatever text they already held.
        switch (type) {
        case HeroCollectionObject.CompensateType.GET:
            _rewardState = heroCollectionObeject.get;
            gemCountLabel.text = _heroCollectionObeject.collectReward.count.ToString();
            break;
        case HeroCollectionObject.CompensateType.MLV:
            _rewardState = heroCollectionObeject.isMaxLevel;
            gemCountLabel.text = _heroCollectionObeject.levelReward.count.ToString();
            // maxLevel is passed as the single format argument to each localized template.
            rewardTitleLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_MaxLvRewardTitle), heroCollectionObeject.maxLevel);
            rewardDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_MaxLvRewardDesc), heroCollectionObeject.maxLevel);
            break;
        case HeroCollectionObject.CompensateType.FSET:
            _rewardState = heroCollectionObeject.fullEquipment;
            gemCountLabel.text = _heroCollectionObeject.equipReward.count.ToString();
            break;
        }

        // Only Possible shows the active accept button. Impossible and Disabled show grey text, and any
        // other state, such as AlreadyGot, is shown as complete with the same light-blue
        // background as Possible.
        if (_rewardState == HeroCollectionObject.CompensateState.Possible) {
            rewardButtonLabel.gameObject.SetActive(true);
            rewardButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Accept);
            // Unity colour components run from 0 to 1, hence each byte value is divided by 255.
            rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 1f);
            rewardButtonBackGround.SetActive(true);
            rewardDisableButtonLabel.gameObject.SetActive(false);
        }
        else {
            rewardButtonBackGround.SetActive(false);
            rewardDisableButtonLabel.gameObject.SetActive(true);
            rewardButtonLabel.gameObject.SetActive(false);
            if (_rewardState == HeroCollectionObject.CompensateState.Impossible) {
                rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Incomplete);
                rewardBackGround.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
            }
            else if (_rewardState == HeroCollectionObject.CompensateState.Disabled) {
                rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_NotAvailable);
                rewardBackGround.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
            }
            else {
                rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Complete);
                rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 1f);
            }
        }
    }

    void OnClickReceiveButton() {
        // This blocks a second claim: after the first click the state is AlreadyGot, so repeated
        // clicks return here.
        if (_rewardState != HeroCollectionObject.CompensateState.Possible) { return; }

        // The local state changes before any other work, so if a later step throws, the button
        // still cannot claim a second time.
        _rewardState = HeroCollectionObject.CompensateState.AlreadyGot;

        string descriptionKey = string.Empty;
        int itemCount = 0;
        InboxItem newInboxItem = null;
        switch (_rewardType) {
        case HeroCollectionObject.CompensateType.GET:
            _heroCollectionObeject.SetGetRewardState(HeroCollectionObject.CompensateState.AlreadyGot);
            // The inbox stores the localization enum name as a key string, not translated text,
            // and the title set below is handled the same way.
            descriptionKey = LocalizationSystem.LocalizationType.InboxWindow_CollectionReward.ToString();
            itemCount = _heroCollectionObeject.collectReward.count;
            // The count put into the inbox item is the same reward count that init showed in
            // gemCountLabel.
            newInboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(_heroCollectionObeject.collectReward.inboxItemType, false, true, itemCount);
            break;
        case HeroCollectionObject.CompensateType.MLV:
            _heroCollectionObeject.SetMaxLevelRewardState(HeroCollectionObject.CompensateState.AlreadyGot);
            descriptionKey = LocalizationSystem.LocalizationType.InboxWindow_MaxLvReward.ToString();
            itemCount = _heroCollectionObeject.levelReward.count;
            newInboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(_heroCollectionObeject.levelReward.inboxItemType, false, true, itemCount);
            break;
        case HeroCollectionObject.CompensateType.FSET:
            _heroCollectionObeject.SetFullEquipmentRewardState(HeroCollectionObject.CompensateState.AlreadyGot);
            descriptionKey = LocalizationSystem.LocalizationType.InboxWindow_EquipmentReward.ToString();
            itemCount = _heroCollectionObeject.equipReward.count;
            newInboxItem = Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(_heroCollectionObeject.equipReward.inboxItemType, false, true, itemCount);
            break;
        }

        // When no item was created, only the title, message and expiry step is skipped, and the
        // log and UI updates below still run.
        if (newInboxItem != null) {
            newInboxItem.title = LocalizationSystem.LocalizationType.CollectionReward_Title.ToString();
            newInboxItem.message = descriptionKey;
            // Expiry is the current server timestamp plus a configured default duration: a time of
            // 1000 plus 600 gives 1600, in whatever unit both values share.
            newInboxItem.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
        }

        NetworkManager.instance.RequestActionLogHeroCollectionReward(_heroType, _rewardType.ToString());

        rewardButtonBackGround.SetActive(false);
        rewardButtonLabel.gameObject.SetActive(false);
        rewardDisableButtonLabel.gameObject.SetActive(true);
        // A chained assignment gives both labels the Complete text, matching what init shows for a
        // reward already taken.
        rewardButtonLabel.text = rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Complete);
        // The window's reward count is refreshed by hero type, so its total reflects this claim.
        WindowManager.instance.GetWindow<HeroCollectionWindow>().UpdateRewardCount(_heroCollectionObeject.heroType);
        rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 1f);

        NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_GiveGem), 5f);

        // Turning the object off and then on makes it enable afresh, so the effect replays even if
        // an earlier claim left it active.
        PopupManager.instance.GetWindow<HeroCollectionRewardPopup>().fireWorkEffect.SetActive(false);
        PopupManager.instance.GetWindow<HeroCollectionRewardPopup>().fireWorkEffect.SetActive(true);

        // The reward sound plays only when sound is on, the LevelUp sound is not playing, and the
        // audio ID is valid.
        if (Settings.instance.sound == true && AudioController.IsPlaying("LevelUp") == false) {
            if (AudioController.IsValidAudioID("Achievement_GetReward") == true) {
                AudioController.Play("Achievement_GetReward");
            }
        }
    }
}
