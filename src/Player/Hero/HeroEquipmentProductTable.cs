/*
 * Loads equipment product rows from a named data table into objects keyed by id, and exposes
 * display helpers built from those rows. Parse reads each row into one instance. The resourceId
 * getter chooses a resource id, ResourcesPath turns it into a resource name through HeroTable, and
 * thumbnail splits that name into a folder path and loads a texture through ResourceManager. The
 * grade also picks one of three ticket background sprite names. Parse must run before any of these
 * helpers have data to work with.
 */
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Base;
using RenriVo.Manager;
using LocalizationSystem;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Player.Hero
{
    /// <summary>
    /// One equipment product row. Most setters are private, so values come from Parse; heroType,
    /// order, hp, attackDamage and heroEquipmentResourceTable can still be changed afterwards by
    /// other code.
    /// </summary>
    public class HeroEquipmentProductTable
    {
        /// <summary>
        /// Holds the explicit resourceId column. The resourceId getter checks it first, and falls
        /// back to manResourceId only when it is null or empty.
        /// </summary>
        string _resourceId = null;

        public string animController;

        /// <summary>
        /// hp and attackDamage are not stored in plain fields. Both properties read and write
        /// through the value of these wrappers.
        /// </summary>
        SecureInt _hpValue = new SecureInt();
        SecureInt _attackDamageValue = new SecureInt();

        public string id { get; private set; }
        /// <summary>
        /// Returns the row's own resourceId when it is non-empty, and otherwise returns
        /// manResourceId. The getter never consults womanResourceId or giantResourceId.
        /// </summary>
        public string resourceId
        {
            get
            {
                if (!string.IsNullOrEmpty(_resourceId))
                    return _resourceId;

                string resourceId = null;
                resourceId = manResourceId;

                return resourceId;
            }
            private set { _resourceId = value; }
        }
        public string manResourceId { get; private set; }
        public string womanResourceId { get; private set; }
        public string giantResourceId { get; private set; } // 자이언트 전용 장비 리소스 아이디
        /// <summary>
        /// Parse never assigns this property, so it stays null until other code sets it.
        /// </summary>
        public HeroEquipmentResourceTable heroEquipmentResourceTable { get; set; } //자이언트 리소스 아이디에 대한 실제 리소스(ResourceId 대체)

        public int equipment { get; private set; }
        public bool isWeapon { get; private set; }
        public int grade { get; private set; }
        public int hp
        {
            get { return _hpValue.value; }
            set { _hpValue.value = value; }
        }
        public int attackDamage
        {
            get { return _attackDamageValue.value; }
            set { _attackDamageValue.value = value; }
        }
        public string name { get; private set; }
        /// <summary>
        /// @"\n" is a verbatim string, so this removes the two-character sequence backslash-n that
        /// is written in the localized text, not a real newline character.
        /// </summary>
        public string inboxName
        {
            get { return name.Replace(@"\n", string.Empty); }
        }
        public int exp { get; private set; }
        public string heroType { get; set; }
        public int order { get; set; }
        public int sellPriceGold { get; private set; }
        public int priceGem { get; private set; }
        public int sellPriceNectar { get; private set; }

        public int upgrade1 { get; private set; }
        public int upgrade2 { get; private set; }
        public int upgrade3 { get; private set; }
        public int upgrade4 { get; private set; }
        public int upgrade5 { get; private set; }

        /// <summary>
        /// Looks up HeroTable again on every access, with no caching. It returns the resource row's
        /// resourceName, or null when resourceId is empty or no matching resource row exists.
        /// </summary>
        public string ResourcesPath
        {
            get
            {
                if (!string.IsNullOrEmpty(resourceId))
                {
                    HeroEquipmentResourceTable resourceTable = HeroTable.instance.GetHeroEquipmentResourceTable(resourceId);
                    if (resourceTable != null)
                        return resourceTable.resourceName;
                }

                return null;
            }
        }
        
        /// <summary>
        /// Grade 1 maps to Bad, 2 to Good and 3 to Best. Any other grade, including 0 from an empty
        /// cell, falls through to the Bad default.
        /// </summary>
        public string equipmentBgName
        {
            get
            {
                string bgName = "TicketBaseBig_Bad";

                switch (grade)
                {
                    case 1:
                        bgName = "TicketBaseBig_Bad";
                        break;
                    case 2:
                        bgName = "TicketBaseBig_Good";
                        break;
                    case 3:
                        bgName = "TicketBaseBig_Best";
                        break;
                }

                return bgName;
            }
        }
        
        /// <summary>
        /// Applies the same grade-to-sprite mapping to a caller-supplied grade. The parameter hides
        /// the grade property, so the instance's own grade is not used here.
        /// </summary>
        public string GetEquipmentBgName(int grade)
        {
            string bgName = "TicketBaseBig_Bad";

            switch (grade)
            {
                case 1:
                    bgName = "TicketBaseBig_Bad";
                    break;
                case 2:
                    bgName = "TicketBaseBig_Good";
                    break;
                case 3:
                    bgName = "TicketBaseBig_Best";
                    break;
            }

            return bgName;
        }

        Texture2D _thumbnail;
        /// <summary>
        /// Loads the texture lazily and keeps it in _thumbnail. Once a texture is stored, later
        /// calls return it without reloading or re-reading ResourcesPath.
        /// </summary>
        public Texture2D thumbnail
        {
            get
            {
                if (_thumbnail == null)
                {
                    // An empty id or an unresolved resource name goes straight to the generic
                    // Icon/HeroNoItem texture.
                    if (resourceId == null || string.IsNullOrEmpty(ResourcesPath))
                    {
                        _thumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/HeroNoItem");
                        return _thumbnail;
                    }
                    // The first three underscore-separated parts become folders. For example, a
                    // name of a_b_c_d gives the path a/b/c/a_b_c_d/ and the load
                    // a/b/c/a_b_c_d/a_b_c_d_Thumb. A name with fewer than three parts throws
                    // IndexOutOfRangeException here.
                    string[] temps = ResourcesPath.Split('_');

                    //Resources 및 AssetFolders 이후로 사용하던 코드는 변경해야 하지만 Asset번들로 사용하지
                    // 않을 경우 이 방법 밖에 없다.. 패스에 폴더 이름이 추가되거나.
                    string path = temps[0] + "/" + temps[1] + "/" + temps[2] + "/" + ResourcesPath + "/";

                    _thumbnail = ResourceManager.instance.LoadResource<Texture2D>
                        (path + ResourcesPath + "_Thumb"); //path/resourcesPath/resourcesPath_Thumb.XXXX = Attachment.psd에서 확인

                    // A built path that loads nothing also falls back to the HeroNoItem icon.
                    if (_thumbnail == null)
                        _thumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/HeroNoItem");
                }

                return _thumbnail;
            }
        }

        /// <summary>
        /// Reads the named table once and builds one instance per data row, keyed by its id column.
        /// Column positions are looked up once by header name before the loop.
        /// </summary>
        public static Dictionary<string, HeroEquipmentProductTable> Parse(string tableName)
        {
            var table = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            var data = new Dictionary<string, HeroEquipmentProductTable>(table.rowCount);

            int idIndex = table.GetKeyIndex("id");
            int heroTypeIndex = table.GetKeyIndex("heroType");
            int resourceIdIndex = table.GetKeyIndex("resourceId");
            int manResourceIdIndex = table.GetKeyIndex("manResourceId");
            int womanResourceIdIndex = table.GetKeyIndex("womanResourceId");
            int giantResourceIdIndex = table.GetKeyIndex("giantResourceId");
            int gradeIndex = table.GetKeyIndex("grade");
            int equipmentIndex = table.GetKeyIndex("equipment");
            int isWeaponIndex = table.GetKeyIndex("isWeapon");
            int sellPriceGoldIndex = table.GetKeyIndex("sellPriceGold");
            int sellPriceNectarIndex = table.GetKeyIndex("sellPriceNectar");
            int priceGemIndex = table.GetKeyIndex("priceGem");
            int hpIndex = table.GetKeyIndex("hp");
            int attackDamageIndex = table.GetKeyIndex("damage");
            int expIndex = table.GetKeyIndex("exp");
            int nameIndex = table.GetKeyIndex("name");
            int upgrade1Index = table.GetKeyIndex("upgrade1");
            int upgrade2Index = table.GetKeyIndex("upgrade2");
            int upgrade3Index = table.GetKeyIndex("upgrade3");
            int upgrade4Index = table.GetKeyIndex("upgrade4");
            int upgrade5Index = table.GetKeyIndex("upgrade5");

            // Row 0 holds the headers, so data starts at row 1.
            for (int i = 1; i < table.Rows.Count; i++)  // index 0 = Header
            {
                var info = new HeroEquipmentProductTable();

                // Rows whose first column is empty are skipped. This tests column 0, which is not
                // necessarily the id column.
                if (string.IsNullOrEmpty(table.GetValue(i, 0)))
                    continue;

                info.id = table.GetValue(i, idIndex);
                info.heroType = table.GetValue(i, heroTypeIndex);
                
                // This goes through the private resourceId setter into _resourceId, so the
                // getter's man-id fallback only applies when this cell is empty.
                info.resourceId = table.GetValue(i, resourceIdIndex);
                info.manResourceId = table.GetValue(i, manResourceIdIndex);
                info.womanResourceId = table.GetValue(i, womanResourceIdIndex);
                info.giantResourceId = table.GetValue(i, giantResourceIdIndex);

                string value = table.GetValue(i, gradeIndex);
                // Empty numeric cells become 0. Non-numeric text makes Convert.ToInt32 throw
                // FormatException, which aborts the whole parse.
                info.grade = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, equipmentIndex);
                info.equipment = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, isWeaponIndex);
                // Only "T", in either case, marks a weapon. An empty cell or any other text gives
                // false.
                info.isWeapon = !string.IsNullOrEmpty(value) ? value.ToUpper().Equals("T") : false;

                value = table.GetValue(i, sellPriceGoldIndex);
                info.sellPriceGold = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, sellPriceNectarIndex);
                info.sellPriceNectar = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, priceGemIndex);
                info.priceGem = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, hpIndex);
                info.hp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, attackDamageIndex);
                // The attackDamage property is filled from the column headed "damage".
                info.attackDamage = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, expIndex);
                info.exp = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, nameIndex);
                // The cell holds a localization key, and name stores the string that
                // LocalizationTable returns for it.
                info.name = LocalizationTable.instance.GetString(value);

                value = table.GetValue(i, upgrade1Index);
                info.upgrade1 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, upgrade2Index);
                info.upgrade2 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, upgrade3Index);
                info.upgrade3 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, upgrade4Index);
                info.upgrade4 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                value = table.GetValue(i, upgrade5Index);
                info.upgrade5 = !string.IsNullOrEmpty(value) ? Convert.ToInt32(value) : 0;

                // Dictionary.Add throws ArgumentException on a repeated id, so ids must be unique
                // across the table.
                data.Add(info.id, info);
            }

            return data;
        }
    }
}
