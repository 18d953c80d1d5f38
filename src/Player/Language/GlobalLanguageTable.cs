/*
 * Single shared table of language entries. The instance comes lazily from TableManager, and Init
 * fills the entries by loading the Table/GlobalLanguageTable text asset and parsing it with
 * GlobalLanguageInfoTable.Parse. Destroy clears the cached instance, so the next access fetches it
 * again.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.Language
{
    public class GlobalLanguageTable : Table
    {
        /// <summary>인스턴스.</summary>
        public static GlobalLanguageTable                   instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<GlobalLanguageTable>();
                }
                return _instance;
            }
        }

        /// <summary>전체 언어 정보들.</summary>
        public Dictionary<string, GlobalLanguageInfoTable>  globalLanguageInfoTables { get { return _globalLanguageInfoTables; } }

        private static GlobalLanguageTable                  _instance                   = null;

        /// <summary>
        /// Starts empty, so lookups before Init find nothing rather than hit null.
        /// </summary>
        private Dictionary<string, GlobalLanguageInfoTable> _globalLanguageInfoTables   = new Dictionary<string, GlobalLanguageInfoTable>();

        /// <summary>초기화.</summary>
        public override bool Init()
        {
            // Init fails only when the text asset can't be loaded.
            if (LoadGlobalLanguageInfoTable() == false)
            {
                return false;
            }

            return true;
        }

        /// <summary>소멸화.</summary>
        public override void Destroy()
        {
            _instance = null;
        }
        
        /// <summary>전체 언어 정보 테이블 로드.</summary>
        public bool LoadGlobalLanguageInfoTable()
        {
            TextAsset textAsset = ResourceManager.instance.LoadResource<TextAsset>("Table/GlobalLanguageTable");
            if (textAsset == null)
            {
                return false;
            }

            // Replaces the whole dictionary rather than merging into it.
            _globalLanguageInfoTables   = GlobalLanguageInfoTable.Parse(textAsset.text);
            return true;
        }

        public string GetLanguageNameByLanguageCode(string languageCode)
        {
            // The literal text Null is returned when no entry has the code.
            string returnValue = "Null";

            // The first entry with a matching code wins, and its name is used as a key into the
            // localization table.
            foreach (KeyValuePair<string, GlobalLanguageInfoTable> chapterLanguageInfoPair in globalLanguageInfoTables)
            {
                if (chapterLanguageInfoPair.Value.languageCode.Equals(languageCode))
                {
                    returnValue = LocalizationSystem.LocalizationTable.instance.GetString
                        (
                        chapterLanguageInfoPair.Value.languageName
                        );
                    return returnValue;
                }
            }

            return returnValue;
        }
    }
}
