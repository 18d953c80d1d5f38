/*
 * Shows the daily login reward list and, when closed, hands the same reward state on to
 * DailyRewardWindow. Init stores the passed InitArguments and builds the list at once. Building
 * first saves total_cnt to PlayerPrefs, then makes one prefab child per table row for the townhall
 * level. LoadDailyLoginRewardAccumCount reads that saved count back statically, so other code can
 * see the last total shown here. The close handler pops this window and pushes DailyRewardWindow
 * with most fields copied over.
 */
namespace RenriVo.GUI.Windows
{
    public class DailyLoginRewardWindow : RenriVo.GUI.BaseSystem.BaseWindow
    {
        /// <summary>
        /// State given by the opening code; every field except received is copied into
        /// DailyRewardWindow's arguments when this window closes.
        /// </summary>
        public class InitArguments
        {
            public bool view = false;
            public int total_cnt;
            public int maxSelectBox;
            public int continuous_cnt;
            public System.Collections.Generic.List<DailyRewardWindow.DailyReward> dailyRewardList;
            public int townhallLevel;
            public bool received = false;

            public InitArguments()
            {
            }
        }

        private const int MAX_COUNT = 4;

        public UnityEngine.GameObject dailyLoginRewardComponentPrefab;

        public UIGrid dailyLoginRewardGrid;

        private RenriVo.GUI.Windows.DailyLoginRewardWindow.InitArguments _initArgs;

        public DailyLoginRewardWindow()
        {
            this._initArgs = null;
        }

        public override void Init(object windowInitArg)
        {
            base.Init(windowInitArg);
            // A direct cast, so an argument of another type throws InvalidCastException, and a
            // null argument leaves _initArgs null so the next call fails on its first field
            // access.
            this._initArgs = (RenriVo.GUI.Windows.DailyLoginRewardWindow.InitArguments)windowInitArg;
            this.CreateDailyLoginRewardList();
        }

        public override void BackButton()
        {
            base.BackButton();
        }

        public override void Close()
        {
            base.Close();
        }

        [Beebyte.Obfuscator.SkipRenameAttribute]
        private void OnClickCloseButton()
        {
            // Pops this window first and only then pushes DailyRewardWindow with the copied state.
            RenriVo.GUI.BaseSystem.WindowManager.instance.PopWindow(null);
            DailyRewardWindow.InitArguments initArguments = new DailyRewardWindow.InitArguments();
            initArguments.maxSelectBox = this._initArgs.maxSelectBox;
            initArguments.continuous_cnt = this._initArgs.continuous_cnt;
            initArguments.dailyRewardList = this._initArgs.dailyRewardList;
            initArguments.total_cnt = this._initArgs.total_cnt;
            initArguments.townhallLevel = this._initArgs.townhallLevel;
            initArguments.view = this._initArgs.view;
            RenriVo.GUI.BaseSystem.WindowManager.instance.PushWindow<DailyRewardWindow>(initArguments, true);
        }

        private void CreateDailyLoginRewardList()
        {
            // Saved before the table lookup, so the count is persisted even when the table is
            // missing and the method returns early.
            this.SaveDailyLoginRewardAccumCount(this._initArgs.total_cnt);
            // Clears children left from an earlier Init so rows are not duplicated.
            RenriVo.Base.RenriVoUtility.DeleteChildObject(this.dailyLoginRewardGrid.gameObject, false);
            System.Collections.Generic.List<Player.Basic.DailyLoginRewardTable> collection = Player.Basic.BasicTable.instance.GetDailyLoginRewardTable(this._initArgs.townhallLevel);
            if (collection == null)
            {
                return;
            }
            for (int i = 0; i < collection.Count; i++)
            {
                UnityEngine.GameObject gameObject = (UnityEngine.GameObject)UnityEngine.Object.Instantiate(this.dailyLoginRewardComponentPrefab);
                gameObject.transform.parent = this.dailyLoginRewardGrid.transform;
                gameObject.transform.localPosition = UnityEngine.Vector3.zero;
                gameObject.transform.transform.localScale = UnityEngine.Vector3.one;
                // Names are the 1-based row number padded to two digits: row index 0 becomes "01"
                // and index 9 becomes "10".
                gameObject.name = string.Format("{0:D2}", i + 1);
                RenriVo.GUI.Components.ListComponent.DailyLoginRewardComponent component = gameObject.GetComponent<RenriVo.GUI.Components.ListComponent.DailyLoginRewardComponent>();
                // Each component gets its table row, its 1-based day number and the total count,
                // so it can compare its day with the total.
                component.Init(collection[i], i + 1, this._initArgs.total_cnt);
            }
            // Asks the grid to lay out the new children rather than repositioning them here.
            this.dailyLoginRewardGrid.repositionNow = true;
        }

        private void SaveDailyLoginRewardAccumCount(int count)
        {
            UnityEngine.PlayerPrefs.SetInt("DailyLoginRewardAccumCount", count);
            UnityEngine.PlayerPrefs.Save();
        }

        public static int LoadDailyLoginRewardAccumCount()
        {
            // Returns -1 when nothing has been saved yet, which a caller can tell apart from a
            // saved count of zero.
            return UnityEngine.PlayerPrefs.GetInt("DailyLoginRewardAccumCount", -1);
        }
    }
}
