/*
 * Holds one language row and builds every row from a text table. Parse finds each column by its
 * header name once, then creates one entry per data row, keyed by id. languageTexture loads the
 * image from resourcePath only on first read.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Manager;

using RenriVo.AssistantSystem.J.JInOut;

namespace Player.Language
{
    public class GlobalLanguageInfoTable
    {
        /// <summary>아이디.</summary>
        public string                                   id                      { get; private set; }
        /// <summary>프로젝트에 정의된 언어코드.</summary>
        public string                                   languageCode            { get; private set; }
        /// <summary>언어 텍스처 리소스 경로.</summary>
        public string                                   resourcePath            { get; private set; }
        /// <summary>프로젝트에 정의된 언어 이름.</summary>
        public string                                   languageName            { get; private set; }
        /// <summary>언어 텍스처.</summary>
        public Texture2D                              languageTexture
        {
            get
            {
                // Cached after the first load; a null result isn't cached, so each read retries.
                // The trimmed path tolerates stray spaces in the cell.
                if (_languageTexture == null)
                {
                    _languageTexture = ResourceManager.instance.LoadResource<Texture2D>(resourcePath.Trim());
                }
                return _languageTexture;
            }
        }

        private Texture2D                           _languageTexture        = null;
        /// <summary>테이블 파싱.</summary>
        /// <param name="tableName">테이블 이름.</param>
        public static Dictionary<string, GlobalLanguageInfoTable> Parse(string tableName)
        {
            // The string goes straight to the Table constructor; GlobalLanguageTable passes the
            // text of its table asset here.
            Table table = new Table(tableName);

            Dictionary<string, GlobalLanguageInfoTable> dictionary = new Dictionary<string, GlobalLanguageInfoTable>(table.rowCount);

            // Looking columns up by header name lets the columns appear in any order.
            int idIndex             = table.GetKeyIndex("id",               true);
            int languageCodeIndex   = table.GetKeyIndex("LanguageCode",     true);
            int resoucePathIndex    = table.GetKeyIndex("ResourcePath",     true);
            int languageNameIndex   = table.GetKeyIndex("LanguageName",     true);

            // Starting at 1 skips row 0.
            for (int i = 1; i < table.Rows.Count; ++i)
            {
                GlobalLanguageInfoTable languageInfo    = new GlobalLanguageInfoTable();

                // 첫번째 열을 주석으로 처리할 수 있으므로 첫번째 열의 값이 있어야 데이터를 파싱한다.
                if (table.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }

                // 기본 구성 파싱.
                languageInfo.id             = table.GetValue(i, idIndex);
                languageInfo.languageCode   = table.GetValue(i, languageCodeIndex);
                languageInfo.resourcePath   = table.GetValue(i, resoucePathIndex);
                languageInfo.languageName   = table.GetValue(i, languageNameIndex);

                // Add throws on a repeated id, so ids must be unique among the rows that are kept.
                dictionary.Add(languageInfo.id, languageInfo);
            }

            return dictionary;
        }
    }
}
