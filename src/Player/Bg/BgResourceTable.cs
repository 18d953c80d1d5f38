/*
 * Loads resource definitions from a named table, turning every row into a BgResourceTable keyed by
 * its id. Parse resolves column indices once and converts each row without skipping any. It
 * derives folder and prefab paths from the underscore-separated parts of the resource and effect
 * names. The shop thumbnail texture is loaded on first read and cached.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using RenriVo.Manager;
using RenriVo.AssistantSystem.J.JInOut;
using RenriVo.Base;

namespace Player.Bg
{
    /// <summary>
    /// One resource row; Parse sets every value, and all setters are private.
    /// </summary>
    public class BgResourceTable
    {
        SecureInt _id = new SecureInt(true);
        public int id
        {
            get { return _id.value; }
            private set { _id.value = value; }
        }

        public string resourceName { get; private set; }

        public string resourcePath { get; private set; }

        public string resourcePrefabFullPath { get; private set; }

        /// <summary>
        /// 배경오브젝트가 이펙트를 가지고 있는 경우 이펙트이름
        /// rocket, goldmine, elixirmine, bomb, transformer등등.
        /// </summary>
        public string effectName { get; private set; }

        public string effectPrefabFullPath { get; private set; }

        public int tileSize { get; private set; }
        public int innerTileSize { get; private set; }

        public string mainTextureVariationName { get; private set; }

        public BgTargetCategoryType bgTargetCategoryType { get; private set; }

        public string floorType { get; private set; }

        public string missionFloorType { get; private set; }

        public string wreckageType { get; private set; }

        public int requiredBuilders { get; private set; }
        public bool hasCollider { get; private set; }

        public bool troopObjectDeployable { get; private set; }
        public int extraUndeployableArea { get; private set; }

        /// <summary>
        /// Path relative to Icon/ShopThumb/, read from the shopThumbnailPath column.
        /// </summary>
        string _shopThumbPath;
        public string shopThumbPath { get { return _shopThumbPath; } private set { _shopThumbPath = value; } }

        Texture2D _shopThumbnail;
        /// <summary>
        /// Loads "Icon/ShopThumb/" + shopThumbPath on first read and caches it. While the load
        /// returns null, each read tries again.
        /// </summary>
        public Texture2D shopThumbnail
        {
            get
            {
                if (_shopThumbnail == null)
                {
                    _shopThumbnail = ResourceManager.instance.LoadResource<Texture2D>("Icon/ShopThumb/" + _shopThumbPath);
                }

                return _shopThumbnail;
            }
        }


        public BgResourceTable()
        {

        }

        /// <summary>
        /// The finalizer only drops the cached texture reference.
        /// </summary>
        ~BgResourceTable()
        {
            _shopThumbnail = null;
        }

        /// <summary>
        /// No row after row 0 is skipped, so each one needs parseable numbers in the id, tileSize,
        /// innerTileSize, requiredBuilders, hasCollider, troopObjectDeployable and
        /// extraUndeployableArea columns. Its bgTargetCategory must also name a
        /// BgTargetCategoryType member after upper-casing. Otherwise Convert or Enum.Parse throws.
        /// </summary>
        public static Dictionary<int, BgResourceTable> Parse(string tableText)
        {
            RenriVo.AssistantSystem.J.JInOut.Table table = new RenriVo.AssistantSystem.J.JInOut.Table(tableText);
            var bgResources = new Dictionary<int, BgResourceTable>(table.rowCount);

            int idKeyIndex = table.GetKeyIndex("id");
            int bgTargetCategoryTypeKeyIndex = table.GetKeyIndex("bgTargetCategory");
            int resourceNameKeyIndex = table.GetKeyIndex("resourceName");
            int effectNameKeyIndex = table.GetKeyIndex("effectName");
            int tileSizeKeyIndex = table.GetKeyIndex("tileSize");
            int innerTileSizeKeyIndex = table.GetKeyIndex("innerTileSize");
            int floorTypeKeyIndex = table.GetKeyIndex("floorType");
            int missionFloorTypeKeyIndex = table.GetKeyIndex("missionFloorType");
            int wreckageTypeKeyIndex = table.GetKeyIndex("wreckageType");
            int requiredBuildersKeyIndex = table.GetKeyIndex("requiredBuilders");
            int hasColliderKeyIndex = table.GetKeyIndex("hasCollider");
            int troopObjectDeployableKeyIndex = table.GetKeyIndex("troopObjectDeployable");
            int extraUndeployableAreaKeyIndex = table.GetKeyIndex("extraUndeployableArea");
            int shopThumbPathKeyIndex = table.GetKeyIndex("shopThumbnailPath");

            for (int i = 1; i < table.Rows.Count; ++i)
            {
                var value = new BgResourceTable();
                value.id = Convert.ToInt32(table.GetValue(i, idKeyIndex));
                value.bgTargetCategoryType = (BgTargetCategoryType)Enum.Parse(typeof(BgTargetCategoryType), table.GetValue(i, bgTargetCategoryTypeKeyIndex).ToUpper());
                value.resourceName = table.GetValue(i, resourceNameKeyIndex);
                value.effectName = table.GetValue(i, effectNameKeyIndex);
                value.tileSize = Convert.ToInt32(table.GetValue(i, tileSizeKeyIndex));
                value.innerTileSize = Convert.ToInt32(table.GetValue(i, innerTileSizeKeyIndex));
                // These three values are stored upper-cased, so any value read back is in upper
                // case.
                value.floorType = table.GetValue(i, floorTypeKeyIndex).ToUpper();
                value.missionFloorType = table.GetValue(i, missionFloorTypeKeyIndex).ToUpper();
                value.wreckageType = table.GetValue(i, wreckageTypeKeyIndex).ToUpper();
                value.requiredBuilders = Convert.ToInt32(table.GetValue(i, requiredBuildersKeyIndex));
                // Any integer above 0 means true; troopObjectDeployable uses the same rule.
                value.hasCollider = Convert.ToInt32(table.GetValue(i, hasColliderKeyIndex)) > 0 ? true : false;
                value.troopObjectDeployable = Convert.ToInt32(table.GetValue(i, troopObjectDeployableKeyIndex)) > 0 ? true : false;
                value.extraUndeployableArea = Convert.ToInt32(table.GetValue(i, extraUndeployableAreaKeyIndex));
                
                value.shopThumbPath = table.GetValue(i, shopThumbPathKeyIndex);

                // resourceName needs at least three underscore-separated parts. For example,
                // "a_b_c_d" gives resourcePath "a/b/c/a_b_c_d/" and prefab path
                // "a/b/c/a_b_c_d/a_b_c_d_Prefab". Fewer parts make arrName[2] throw
                // IndexOutOfRangeException.
                string[] arrName = value.resourceName.Split(new char[] { '_' }, int.MaxValue);
                value.resourcePath = arrName[0] + '/' + arrName[1] + '/' + arrName[2] + '/' + value.resourceName + '/';
                value.resourcePrefabFullPath = value.resourcePath + value.resourceName + "_Prefab";

                // An effect name needs at least one underscore and uses only its first two parts:
                // "x_y_z" gives "x/y/x_y_z", with no "_Prefab" suffix. Without an effect name the
                // path stays null.
                if (!string.IsNullOrEmpty(value.effectName))
                {
                    string[] arrEffectName = value.effectName.Split(new char[] { '_' }, int.MaxValue);
                    value.effectPrefabFullPath = arrEffectName[0] + '/' + arrEffectName[1] + '/' + value.effectName;
                }

                // A duplicate id throws ArgumentException from Add.
                bgResources.Add(value.id, value);
            }

            return bgResources;
        }
    }
}
