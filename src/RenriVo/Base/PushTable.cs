/*
 * Loads push-notification definitions from the Table/PushTable text and serves them by id. Parse
 * turns each data row into a PushInfo, resolving title, subtitle and ticker text through
 * LocalizationTable, so that table must be ready before Init runs. The instance property caches
 * the table from TableManager until Destroy clears it. GetPushInfo and HasRemindPush read the
 * dictionary Parse fills.
 */
namespace RenriVo.Base
{
    using RenriVo.AssistantSystem.J.JInOut;
    using System;
    using System.Collections.Generic;
    using UnityEngine;

    public class PushTable : Table
    {
        private static PushTable _instance;
        /// <summary>
        /// Keyed by id; stays null if Init fails or has not run.
        /// </summary>
        private Dictionary<string, PushInfo> _pushInfoList;

        public static PushTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<PushTable>();
                }
                return _instance;
            }
        }

        public override void Destroy()
        {
            _instance = null;
        }

        public bool HasRemindPush(string pushId)
        {
            // False for an unknown id instead of throwing, and also false when remindCount is zero
            // or negative.
            return this._pushInfoList.ContainsKey(pushId) && (this._pushInfoList[pushId].remindCount > 0);
        }

        public override bool Init()
        {
            TextAsset asset = RenriVo.Manager.ResourceManager.instance.LoadResource<TextAsset>("Table/PushTable");
            // Returning false leaves _pushInfoList unset.
            if (asset == null)
            {
                return false;
            }
            this.Parse(asset.text);
            return true;
        }

        private void Parse(string text)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(text);
            if (table != null)
            {
                int keyIndex = table.GetKeyIndex("id", true);
                int titleIndex = table.GetKeyIndex("title", true);
                int subtitleIndex = table.GetKeyIndex("subtitle", true);
                int tickerTextIndex = table.GetKeyIndex("tickerText", true);
                int remindCountIndex = table.GetKeyIndex("remindCount", true);
                int remindDurationIndex = table.GetKeyIndex("remindDuration", true);
                int extraDataIndex = table.GetKeyIndex("extraData", true);
                this._pushInfoList = new Dictionary<string, PushInfo>(table.Rows.Count);
                // Skips row 0 and any row whose first cell is empty.
                for (int i = 1; i < table.Rows.Count; i++)
                {
                    if (table.GetValue(i, 0) != string.Empty)
                    {
                        PushInfo infoLocalization = new PushInfo();
                        infoLocalization.id = table.GetValue(i, keyIndex);
                        // The cell holds a localization key; the stored text is the string it
                        // resolves to at parse time.
                        infoLocalization.title = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, titleIndex));
                        infoLocalization.subtitle = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, subtitleIndex));
                        infoLocalization.tickerText = LocalizationSystem.LocalizationTable.instance.GetString(table.GetValue(i, tickerTextIndex));
                        // int.Parse throws FormatException on a blank or non-numeric cell, which
                        // stops the whole parse.
                        infoLocalization.remindCount = int.Parse(table.GetValue(i, remindCountIndex));
                        infoLocalization.remindDuration = int.Parse(table.GetValue(i, remindDurationIndex));
                        infoLocalization.extraData = table.GetValue(i, extraDataIndex);
                        // Add throws ArgumentException on a repeated id.
                        this._pushInfoList.Add(infoLocalization.id, infoLocalization);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a nullable copy so a missing id gives null; callers must check HasValue before
        /// reading Value.
        /// </summary>
        public PushInfo? GetPushInfo(string pushId)
        {
            if (_pushInfoList.ContainsKey(pushId))
            {
                return _pushInfoList[pushId];
            }

            return null;
        }

        /// <summary>
        /// Being a struct, each PushInfo handed out is a copy, and editing it does not change the
        /// stored entry.
        /// </summary>
        public struct PushInfo
        {
            public string id;
            public string title;
            public string subtitle;
            public string tickerText;
            public int remindCount;
            public int remindDuration;
            public string extraData;
        }
    }
}
