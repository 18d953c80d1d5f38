/*
 * Table subclass that TableManager supplies. Init loads the "Table/GuildWarConfigDataTable" text
 * asset and passes its text to Parse. The static instance property caches what TableManager
 * returns until Destroy clears it.
 */
using UnityEngine;
using RenriVo.Manager;

namespace RenriVo.Base;

public class GuildWarConfigDataTable : RenriVo.Base.Table {
    private static GuildWarConfigDataTable _instance;

    public static GuildWarConfigDataTable instance {
        get {
            // The table is fetched on first access. After Destroy the next access asks
            // TableManager again.
            if(_instance == null) {
                _instance = TableManager.instance.GetTable<GuildWarConfigDataTable>();
            }

            return _instance;
        }
    }

    public override bool Init() {
        TextAsset asset = ResourceManager.instance.LoadResource<TextAsset>("Table/GuildWarConfigDataTable");
        this.Parse(asset.text);
        return true;
    }

    public override void Destroy() {
        _instance = null;
    }

    private void Parse(string tableText) {

    }
}
