/*
 * Loads emblem rows from a named data table into a dictionary keyed by each row's id. Each row
 * exposes its shop figures, localized names and the places where it is obtained. Parse finds each
 * column's position by header name once, then walks the data rows. As it goes, it localizes the
 * name, the inboxName and each non-empty place cell through LocalizationTable. Two read-only views
 * build on the parsed fields: thumbnailTexture loads its texture from thumbnailPath on first use,
 * and getPlaceName joins the places into one display string.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;


/// <summary>
/// 전체 정제
/// 12.12
/// </summary>
/// 
namespace Player.Hero
{
    public class EmblemTable
    {
        #region enum
        /// <summary>
        /// Parse leaves a row at NONE, the default value, when its type cell names no member after
        /// upper-casing and trimming.
        /// </summary>
        public enum EmblemType
        {
            NONE,
            EMBLEM_GLORY,
            EMBLEM_FIRE,
            EMBLEM_WISDOM,
            EMBLEM_GREED,
            EMBLEM_ADVENTURE
        }
        #endregion

        #region Property
        public string id { get; private set; }

        public EmblemType type { get; private set; }

        public string name { get; private set; }

        public int shopId { get; private set; }

        public int gemCost { get; private set; }

        public int shopCnt { get; private set; }

        public string thumbnailPath { get; private set; }

        public string inboxName;

        private Texture2D _thumbnailTexture;
        /// <summary>
        /// Loads lazily: the first read with a non-empty thumbnailPath asks ResourceManager for the
        /// texture and caches it in _thumbnailTexture. If that load yields null, the next read
        /// tries again. With an empty path the texture stays null and nothing is loaded.
        /// </summary>
        public Texture2D thumbnailTexture
        {
            get
            {
                if (_thumbnailTexture == null && !string.IsNullOrEmpty(this.thumbnailPath))
                {
                    // thumbnailTexture Load
                    _thumbnailTexture = RenriVo.Manager.ResourceManager.instance.LoadResource<Texture2D>(this.thumbnailPath);
                }
                return _thumbnailTexture;
            }
        }

        /// <summary>
        /// 획득한 장소 (,로 구분하여 최대 5개)
        /// </summary>
        public List<string> getPlaceList = new List<string>();
        /// <summary>
        /// Builds the localized Emblem_Location text, then the places separated by bare commas,
        /// with no space and no trailing comma. For places A and B the result is the label followed
        /// by "A,B"; with no places it is the label alone. A new string is built on every read.
        /// </summary>
        public string getPlaceName
        {
            get
            {
                StringBuilder getPlaceString = new StringBuilder();
                getPlaceString.Append(LocalizationSystem.LocalizationTable.instance.GetString(LocalizationSystem.LocalizationType.Emblem_Location));
                for (int i = 0; i < getPlaceList.Count; i++)
                {
                    getPlaceString.Append(getPlaceList[i]);
                    if (i < (getPlaceList.Count - 1))
                        getPlaceString.Append(",");
                }

                return getPlaceString.ToString();
            }
        }
        #endregion

        #region Parse
        public static Dictionary<string, EmblemTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table J_Table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);
            // rowCount only sizes the dictionary up front; the row loop takes its bound from
            // Rows.Count instead.
            Dictionary<string, EmblemTable> tableDic = new Dictionary<string, EmblemTable>(J_Table.rowCount);

            #region Index
            int idIndex = J_Table.GetKeyIndex("id");
            int typeIndex = J_Table.GetKeyIndex("type");
            int nameIndex = J_Table.GetKeyIndex("name");
            int getShopIdIndex = J_Table.GetKeyIndex("shopId");
            int gemCostIndex = J_Table.GetKeyIndex("gemCost");
            int purchaseCntIndex = J_Table.GetKeyIndex("shopCnt");
            int thumbnailIndex = J_Table.GetKeyIndex("thumbnail");
            int inboxNameIndex = J_Table.GetKeyIndex("inboxName");
            int place1Index = J_Table.GetKeyIndex("getPlace1");
            int place2Index = J_Table.GetKeyIndex("getPlace2");
            int place3Index = J_Table.GetKeyIndex("getPlace3");
            int place4Index = J_Table.GetKeyIndex("getPlace4");
            int place5Index = J_Table.GetKeyIndex("getPlace5");
            #endregion

            #region Parse
            // Starts at 1 so row 0 is not read as data, and a row whose first cell is empty is
            // skipped entirely.
            for (int i = 1; i < J_Table.Rows.Count; i++)
            {
                if (J_Table.GetValue(i, 0) == string.Empty)
                    continue;

                // Each kept row becomes a new instance added under its id; if two rows share an
                // id, Dictionary.Add throws ArgumentException.
                EmblemTable rowData = new EmblemTable();
                string value = string.Empty;

                // Id
                rowData.id = J_Table.GetValue(i, idIndex);

                // type
                value = J_Table.GetValue(i, typeIndex);
                // The cell is upper-cased and trimmed before the check, so " emblem_fire " matches
                // EMBLEM_FIRE. Enum.IsDefined guards Enum.Parse, which would otherwise throw on an
                // unknown name.
                if (System.Enum.IsDefined(typeof(EmblemType), value.ToUpper().Trim()))
                    rowData.type = (EmblemTable.EmblemType)System.Enum.Parse(typeof(EmblemTable.EmblemType), value.ToUpper().Trim());

                // name
                value = J_Table.GetValue(i, nameIndex);
                rowData.name = LocalizationSystem.LocalizationTable.instance.GetString(value);

                // thumbnailPath
                rowData.thumbnailPath = J_Table.GetValue(i, thumbnailIndex);

                // 상점 ID
                value = J_Table.GetValue(i, getShopIdIndex);
                // shopId, gemCost and shopCnt have no empty-cell fallback. Convert.ToInt32 throws
                // FormatException on an empty string, so these cells must hold integers.
                rowData.shopId = System.Convert.ToInt32(value);

                // 젬 가격
                value = J_Table.GetValue(i, gemCostIndex);
                rowData.gemCost = System.Convert.ToInt32(value);

                // 상점 구매 갯수
                value = J_Table.GetValue(i, purchaseCntIndex);
                rowData.shopCnt = System.Convert.ToInt32(value);

                // inboxName
                value = J_Table.GetValue(i, inboxNameIndex);
                rowData.inboxName = LocalizationSystem.LocalizationTable.instance.GetString(value);

                //place1, 2, 3, 4, 5
                value = J_Table.GetValue(i, place1Index);
                // Each of the five place cells is added only when non-empty. The list therefore
                // keeps the filled places in column order, and a blank getPlace2 simply moves
                // getPlace3 up one position.
                if (!string.IsNullOrEmpty(value))
                {
                    value = LocalizationSystem.LocalizationTable.instance.GetString(value);
                    rowData.getPlaceList.Add(value);
                }
                value = J_Table.GetValue(i, place2Index);
                if (!string.IsNullOrEmpty(value))
                {
                    value = LocalizationSystem.LocalizationTable.instance.GetString(value);
                    rowData.getPlaceList.Add(value);
                }
                value = J_Table.GetValue(i, place3Index);
                if (!string.IsNullOrEmpty(value))
                {
                    value = LocalizationSystem.LocalizationTable.instance.GetString(value);
                    rowData.getPlaceList.Add(value);
                }
                value = J_Table.GetValue(i, place4Index);
                if (!string.IsNullOrEmpty(value))
                {
                    value = LocalizationSystem.LocalizationTable.instance.GetString(value);
                    rowData.getPlaceList.Add(value);
                }
                value = J_Table.GetValue(i, place5Index);
                if (!string.IsNullOrEmpty(value))
                {
                    value = LocalizationSystem.LocalizationTable.instance.GetString(value);
                    rowData.getPlaceList.Add(value);
                }

                // Data Add
                tableDic.Add(rowData.id, rowData);
            }
            #endregion

            return tableDic;
        }
        #endregion
    }
}
