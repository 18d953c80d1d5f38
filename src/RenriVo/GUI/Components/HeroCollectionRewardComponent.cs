/*
 * Shows one reward row of a hero collection and lets the player claim it. init picks the reward
 * the row stands for by CompensateType: collect, max level, one of the two equipment rewards, or
 * one of three transcend tiers. It then fills the reward's count, icon and, for some types, its
 * title and description, and styles the button from the reward's CompensateState.
 * OnClickReceiveButton acts only while that state is Possible. It marks the reward as got on the
 * shared HeroCollectionObject, creates an inbox item, sends an action log, switches the row to its
 * completed look, refreshes the collection window's count and plays feedback. The click depends on
 * fields that init stored, so init must run first.
 */
using UnityEngine;
using Player.Hero;
using Player.Inbox;
using RenriVo.GUI; using RenriVo.GUI.BaseSystem; using RenriVo.GUI.Popup; using RenriVo.Manager; using RenriVo.Base; using RenriVo.AssistantSystem.J; using RenriVo.Controller; using RenriVo.GUI.Windows;
using System.Text;

namespace RenriVo.GUI.Components
{
    public class HeroCollectionRewardComponent : MonoBehaviour
    {
        public UILabel rewardButtonLabel;
        public UILabel rewardDisableButtonLabel;
        public GameObject rewardButtonBackGround;
        public UISprite rewardBackGround;
        public UILabel itemCount;
        public UITexture itemImage;
        public UILabel rewardTitleLabel;
        public UILabel rewardDescLabel;

        /// <summary>
        /// init sets these fields, and they decide which reward OnClickReceiveButton claims and
        /// whether it proceeds at all.
        /// </summary>
        private HeroCollectionObject.CompensateType _rewardType;
        private string _heroType;
        private HeroCollectionObject.CompensateState _rewardState;

        private HeroCollectionObject _heroCollectionObeject;

        /// <summary>
        /// Each case copies the matching state from the collection object and shows that reward's
        /// count and icon. Only MLV and the transcend cases write the title and description, so
        /// GET, FSET and ASET leave those labels as they were. An unlisted type leaves _rewardState
        /// unchanged.
        /// </summary>
        public void init(HeroCollectionObject heroCollectionObeject, HeroCollectionObject.CompensateType type)
        {
            _heroType = heroCollectionObeject.heroType;
            _rewardType = type;
            _heroCollectionObeject = heroCollectionObeject;

            switch (type)
            {
                case HeroCollectionObject.CompensateType.GET :
                    _rewardState = heroCollectionObeject.get;
                    this.itemCount.text = _heroCollectionObeject.collectReward.count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.collectReward);
                    break;
                case HeroCollectionObject.CompensateType.MLV:
                    _rewardState = heroCollectionObeject.isMaxLevel;
                    this.itemCount.text = _heroCollectionObeject.levelReward.count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.levelReward);

                    // The localized strings are format templates filled with maxLevel as {0}; for
                    // example, a template "Reach Lv{0}" with maxLevel 60 reads "Reach Lv60".
                    rewardTitleLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_MaxLvRewardTitle), heroCollectionObeject.maxLevel);
                    rewardDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_MaxLvRewardDesc), heroCollectionObeject.maxLevel);
                    break;
                case HeroCollectionObject.CompensateType.FSET:
                    _rewardState = heroCollectionObeject.fullMAXLevelEquipment;
                    this.itemCount.text = _heroCollectionObeject.maxLevelEquipReward.count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.maxLevelEquipReward);
                    break;
                case HeroCollectionObject.CompensateType.ASET:
                    _rewardState = heroCollectionObeject.fullEquipment;
                    this.itemCount.text = _heroCollectionObeject.fullEquipReward.count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.fullEquipReward);
                    break;
                case HeroCollectionObject.CompensateType.TRS1:
                    // Transcend tiers are 1-based on screen but 0-based in the lists: TRS1 reads
                    // index 0 and passes 1 to the title format, and TRS3 reads index 2 and passes
                    // 3.
                    _rewardState = heroCollectionObeject.transcendList[0];
                    this.itemCount.text = _heroCollectionObeject.transcendRewardList[0].count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.transcendRewardList[0]);

                    rewardTitleLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendTitle), 1);
                    rewardDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendDesc), 1);
                    break;
                case HeroCollectionObject.CompensateType.TRS2:
                    _rewardState = heroCollectionObeject.transcendList[1];
                    this.itemCount.text = _heroCollectionObeject.transcendRewardList[1].count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.transcendRewardList[1]);

                    rewardTitleLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendTitle), 2);
                    rewardDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendDesc), 2);
                    break;
                case HeroCollectionObject.CompensateType.TRS3:
                    _rewardState = heroCollectionObeject.transcendList[2];
                    this.itemCount.text = _heroCollectionObeject.transcendRewardList[2].count.ToString();
                    this.itemImage.mainTexture = GetItemImageTexture(_heroCollectionObeject.transcendRewardList[2]);

                    rewardTitleLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendTitle), 3);
                    rewardDescLabel.text = string.Format(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_TranscendDesc), 3);
                    break;
            }

            if (_rewardState == HeroCollectionObject.CompensateState.Possible)      // 받을 수 있을 때
            {
                rewardButtonLabel.gameObject.SetActive(true);
                rewardButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Accept);
                // The claimable state and the completed states share this tint.
                rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 255f / 255f);
                rewardButtonBackGround.SetActive(true);
                rewardDisableButtonLabel.gameObject.SetActive(false);
            }
            else    // 될 수 없을 때
            {
                rewardButtonBackGround.SetActive(false);
                rewardDisableButtonLabel.gameObject.SetActive(true);
                rewardButtonLabel.gameObject.SetActive(false);

                // Impossible shows the incomplete text and Disabled shows the not-available text,
                // both on the second tint. Any other state, such as AlreadyGot, falls to the
                // complete text with the claimable tint.
                if (_rewardState == HeroCollectionObject.CompensateState.Impossible)
                {
                    rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Incomplete);
                    rewardBackGround.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
                }
                else if(_rewardState == HeroCollectionObject.CompensateState.Disabled)
                {
                    rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_NotAvailable);
                    rewardBackGround.color = new Color(210f / 255f, 214f / 255f, 217f / 255f);
                }
                else
                {
                    rewardDisableButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Complete);
                    rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 255f / 255f);
                }
            }
        }

        /// <summary>
        /// Maps the reward's inbox type to a resource path and loads it. Types without a case, such
        /// as NONE, keep the default "Icon/HeroNoItem" path.
        /// </summary>
        private Texture2D GetItemImageTexture(HeroCollectionReward heroColRwd)
        {
            InboxItemType type = heroColRwd.inboxItemType;
            string path = "Icon/HeroNoItem";

            switch(type)
            {
                case InboxItemType.GOLD : path = "Icon/Result/GoldNoTrim";
                    break;
                case InboxItemType.GEM : path = "Icon/Result/Gem";
                    break;
                case InboxItemType.NECTAR : path = "Icon/Result/NectarNoTrim";
                    break;
                case InboxItemType.EXP_STONE :
                    // For experience stones the product table id is parsed as the stone level and
                    // clamped to 1..6. For example, "9" gives heroexpstone_lv6 and "0" gives
                    // heroexpstone_lv1. A non-numeric id makes int.Parse throw a FormatException.
                    int expStoneLevel = int.Parse(heroColRwd.rewardItemProductTableId);
                    if (expStoneLevel < 1) expStoneLevel = 1;
                    if (expStoneLevel > 6) expStoneLevel = 6;
                    path = string.Format("GUIImages/HeroExpStone/heroexpstone_lv{0}", expStoneLevel);
                    break;
                case InboxItemType.AETHER :
                    path = "Icon/Result/AetherNoTrim";
                    break;
                case InboxItemType.HERO_VOUCHER :
                // Vouchers and gifts share one ticket icon, and the two term-hero types share
                // another.
                case InboxItemType.HERO_GIFT :
                    path = "Icon/Result/Ticket_Herocard1";
                    break;
                case InboxItemType.TERM_HERO :
                case InboxItemType.TERM_HERO_VOUCHER :
                    path = "Icon/Result/Ticket_TermHerocard1";
                    break;
                case InboxItemType.TRAP_REFILL :
                    path = "Icon/Result/Ticket_TrapRefill";
                    break;
                case InboxItemType.TROOP_PACKAGE:
                    path = "Icon/Result/TroopDCTicket";
                    break;
            }

            return ResourceManager.instance.LoadResource<Texture2D>(path);
        }

        #region Button Handler
        /// <summary>
        /// Claims the reward this row was given in init, granting it through the inbox and updating
        /// both the collection object and the row's display.
        /// </summary>
        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickReceiveButton()
        {
            if (_rewardState != HeroCollectionObject.CompensateState.Possible)
                return;

            // The state is marked AlreadyGot before any other work, so a second click hits the
            // guard above and returns. One row therefore grants its reward at most once.
            _rewardState = HeroCollectionObject.CompensateState.AlreadyGot;

            // These defaults apply when no case matches: item stays null and no inbox fields are
            // written, but the log, UI change and message below still run.
            InboxItemType inboxType = InboxItemType.NONE;
            string message = "";
            int count = 0;
            string productTableId = "";

            InboxItem item = null;

            switch (_rewardType)
            {
                case HeroCollectionObject.CompensateType.GET:
                    // Each case first records AlreadyGot on the collection object through its own
                    // setter. It then copies that reward's type, count and product id and creates
                    // an inbox item with the count.
                    _heroCollectionObeject.SetGetRewardState(HeroCollectionObject.CompensateState.AlreadyGot);

                    inboxType = _heroCollectionObeject.collectReward.inboxItemType;
                    // The message is the LocalizationType member name as text, for example
                    // "InboxWindow_CollectionReward", not a translated string.
                    message = LocalizationSystem.LocalizationType.InboxWindow_CollectionReward.ToString();
                    count = _heroCollectionObeject.collectReward.count;
                    productTableId = _heroCollectionObeject.collectReward.rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.MLV:
                    _heroCollectionObeject.SetMaxLevelRewardState(HeroCollectionObject.CompensateState.AlreadyGot);

                    inboxType = _heroCollectionObeject.levelReward.inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_MaxLvReward.ToString();
                    count = _heroCollectionObeject.levelReward.count;
                    productTableId = _heroCollectionObeject.levelReward.rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.FSET:
                    _heroCollectionObeject.SetFullMaxLevelEquipmentRewardState(HeroCollectionObject.CompensateState.AlreadyGot);

                    inboxType = _heroCollectionObeject.maxLevelEquipReward.inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_EquipmentReward.ToString();
                    count = _heroCollectionObeject.maxLevelEquipReward.count;
                    productTableId = _heroCollectionObeject.maxLevelEquipReward.rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.ASET:
                    _heroCollectionObeject.SetFullEquipmentRewardState(HeroCollectionObject.CompensateState.AlreadyGot);

                    inboxType = _heroCollectionObeject.fullEquipReward.inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_EquipmentReward.ToString();
                    count = _heroCollectionObeject.fullEquipReward.count;
                    productTableId = _heroCollectionObeject.fullEquipReward.rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.TRS1:
                    // SetTranscendRewardState takes the 1-based tier, while the reward list is
                    // read at the tier minus one.
                    _heroCollectionObeject.SetTranscendRewardState(HeroCollectionObject.CompensateState.AlreadyGot, 1);

                    inboxType = _heroCollectionObeject.transcendRewardList[0].inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_TranscendReward.ToString();
                    count = _heroCollectionObeject.transcendRewardList[0].count;
                    productTableId = _heroCollectionObeject.transcendRewardList[0].rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.TRS2:
                    _heroCollectionObeject.SetTranscendRewardState(HeroCollectionObject.CompensateState.AlreadyGot, 2);

                    inboxType = _heroCollectionObeject.transcendRewardList[1].inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_TranscendReward.ToString();
                    count = _heroCollectionObeject.transcendRewardList[1].count;
                    productTableId = _heroCollectionObeject.transcendRewardList[1].rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
                case HeroCollectionObject.CompensateType.TRS3:
                    _heroCollectionObeject.SetTranscendRewardState(HeroCollectionObject.CompensateState.AlreadyGot, 3);

                    inboxType = _heroCollectionObeject.transcendRewardList[2].inboxItemType;
                    message = LocalizationSystem.LocalizationType.InboxWindow_TranscendReward.ToString();
                    count = _heroCollectionObeject.transcendRewardList[2].count;
                    productTableId = _heroCollectionObeject.transcendRewardList[2].rewardItemProductTableId;

                    item = Controller.Main.instance.myPlayerDataManager.playerData.inboxData.CreateInboxItem(inboxType, false, true, count);
                    break;
            }

            // Title, message and expiry are filled in only when an item came back from
            // CreateInboxItem.
            if (item != null)
            {
                item.title = LocalizationSystem.LocalizationType.CollectionReward_Title.ToString();
                item.message = message;
                // The expiry is the current server timestamp plus ConfigDataTable.defaultTime; for
                // example, 1000 plus 600 gives 1600 in the same units.
                item.expirationTime = JWWW.instance.serverTimestamp.GetCurrentServerTimestamp() + ConfigDataTable.instance.defaultTime;
                // Experience stone items also carry the product table id string as their grade and
                // the reward count on the subclass.
                if(item.type == InboxItemType.EXP_STONE)
                {
                    (item as InboxItemExpStone).grade = productTableId;
                    (item as InboxItemExpStone).count = count;
                }
            }

            // The log receives the hero type and the enum name of the reward type, such as "TRS2".
            NetworkManager.instance.RequestActionLogHeroCollectionReward(_heroType, _rewardType.ToString());
        
            rewardButtonBackGround.SetActive(false);
            rewardButtonLabel.gameObject.SetActive(false);
            rewardDisableButtonLabel.gameObject.SetActive(true);
            // Both labels get the complete text, so the hidden active label holds the same text as
            // the visible one.
            rewardDisableButtonLabel.text = rewardButtonLabel.text = LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_Complete);

            // The window's reward count for this hero type is refreshed after the collection
            // object's state has changed.
            WindowManager.instance.GetWindow<HeroCollectionWindow>().UpdateRewardCount(_heroCollectionObeject.heroType);

            rewardBackGround.color = new Color(159f / 255f, 239f / 255f, 255f / 255f);

            NguiController.instance.SystemMessage(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.CollectionRewardPopup_GiveGem), 5.0f);

            // Switching the effect off before on makes the activation happen anew even if the
            // effect is still showing from an earlier claim. SetActive(true) alone does nothing on
            // an object that is already active.
            PopupManager.instance.GetWindow<HeroCollectionRewardPopup>().fireWorkEffect.SetActive(false);
            PopupManager.instance.GetWindow<HeroCollectionRewardPopup>().fireWorkEffect.SetActive(true);

            // The sound plays only when sound is enabled and the clip is not already playing, so
            // quick claims don't stack it.
            if (RenriVo.Base.Settings.instance.sound && !AudioController.IsPlaying("Achievement_GetReward"))
                AudioController.Play("Achievement_GetReward");
        }

        #endregion
    }
}
