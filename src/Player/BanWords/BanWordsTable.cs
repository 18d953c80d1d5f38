/*
 * Holds two word lists, one for chat and one for nicknames, each parsed from its own text asset
 * into records keyed by id. Init loads chat first, then nicknames. Validation lowercases both the
 * input and each banned word and reports the first match; FilterBanMsg masks every match with
 * stars and keeps the original casing of the rest. The singleton is resolved lazily through
 * TableManager and reset by Destroy.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using RenriVo.Base;
using RenriVo.Manager;

namespace Player.BanWords
{
    /// <summary>
    /// One row of the chat ban-word table; Parse builds all rows at once, and the private setters
    /// keep records fixed afterwards.
    /// </summary>
    public class BanChatWordsTable
    {

        public string id { get; private set; }
        public string bannedword { get; private set; }


        public static Dictionary<string, BanChatWordsTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<string, BanChatWordsTable> dic = new Dictionary<string, BanChatWordsTable>(t.rowCount);

            int idx_id = t.GetKeyIndex("id", true);
            int idx_word = t.GetKeyIndex("bannedword", true);

            // Reading starts at row 1, so row 0 is never taken as data; rows with an empty first
            // column are skipped, and a repeated id makes Add throw.
            for (int i = 1; i < t.Rows.Count; ++i)
            {
                BanChatWordsTable _base = new BanChatWordsTable();

                if (t.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }
                _base.id = t.GetValue(i, idx_id);
                _base.bannedword = t.GetValue(i, idx_word);

                dic.Add(_base.id, _base);
            }

            return dic;
        }

    }

    /// <summary>
    /// Same layout and parsing rules as BanChatWordsTable, read from the nickname asset.
    /// </summary>
    public class BanNickWordsTable
    {

        public string id { get; private set; }
        public string bannedword { get; private set; }


        public static Dictionary<string, BanNickWordsTable> Parse(string tableName)
        {
            RenriVo.AssistantSystem.J.JInOut.Table t = new RenriVo.AssistantSystem.J.JInOut.Table(tableName);

            Dictionary<string, BanNickWordsTable> dic = new Dictionary<string, BanNickWordsTable>(t.rowCount);

            int idx_id = t.GetKeyIndex("id", true);
            int idx_word = t.GetKeyIndex("bannedword", true);

            for (int i = 1; i < t.Rows.Count; ++i)
            {
                BanNickWordsTable _base = new BanNickWordsTable();

                if (t.GetValue(i, 0) == string.Empty)
                {
                    continue;
                }
                _base.id = t.GetValue(i, idx_id);
                _base.bannedword = t.GetValue(i, idx_word);

                dic.Add(_base.id, _base);
            }

            return dic;
        }

    }

    public class BanWordsTable : Table
    {

        // 금지된 단어를 등록하는 테이블.
        private static BanWordsTable _instance = null;

        private Dictionary<string, BanChatWordsTable> _banChatWordsTables = new Dictionary<string, BanChatWordsTable>();
        private Dictionary<string, BanNickWordsTable> _banNicknameWordsTables = new Dictionary<string, BanNickWordsTable>();

        public static BanWordsTable instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = TableManager.instance.GetTable<BanWordsTable>();
                }
                return _instance;
            }
        }

        /// <summary>
        /// Stops at the first missing asset; if the chat list fails, the nickname list is not
        /// loaded and keeps its previous contents.
        /// </summary>
        public override bool Init()
        {
            if (!LoadBanChatWordsTable())
            {
                return false;
            }
            if (!LoadBanNickWordsTable())
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only the cached reference is cleared; the next instance access asks TableManager again.
        /// </summary>
        public override void Destroy()
        {
            _instance = null;
        }

        public bool LoadBanChatWordsTable()
        {
            TextAsset banWordsTable = ResourceManager.instance.LoadResource<TextAsset>("Table/BanWord");

            if (banWordsTable == null)
                return false;

            _banChatWordsTables = BanChatWordsTable.Parse(banWordsTable.text);

            return true;
        }

        public bool LoadBanNickWordsTable()
        {
            TextAsset banWordsTable = ResourceManager.instance.LoadResource<TextAsset>("Table/BanName");

            if (banWordsTable == null)
                return false;

            _banNicknameWordsTables = BanNickWordsTable.Parse(banWordsTable.text);

            return true;
        }

        //Nickname
        public bool IsValidNickname(string nickname, out string banWord)
        {
            // Matching is a case-insensitive substring test, so "xBADx" fails on banned "bad";
            // with several matches, banWord is whichever entry the dictionary enumerates first. A
            // null nickname throws at ToLower.
            bool isValidNickname = true;
            banWord = string.Empty;
            string name = nickname.ToLower();
            foreach (KeyValuePair<string, BanNickWordsTable> item in _banNicknameWordsTables)
            {
                if (name.Contains(item.Value.bannedword.ToLower()))
                {
                    isValidNickname = false;
                    banWord = item.Value.bannedword;
                    break;
                }
            }
            return isValidNickname;
        }

        /// <summary>
        /// Same rule as IsValidNickname, checked against the chat list; banWord stays empty when
        /// the message passes.
        /// </summary>
        public bool IsValidMsg(string msg, out string banWord)
        {
            bool isValidMsg = true;
            banWord = string.Empty;
            string message = msg.ToLower();
            foreach (KeyValuePair<string, BanChatWordsTable> item in _banChatWordsTables)
            {
                if (message.Contains(item.Value.bannedword.ToLower()))
                {
                    isValidMsg = false;
                    banWord = item.Value.bannedword;
                    break;
                }
            }

            return isValidMsg;
        }

        /// <summary>
        /// Masks a lowered copy, where each hit becomes stars of the same length so indices still
        /// line up, then copies each star position into the original. Example: "Hello BAD" with
        /// banned "bad" lowers to "hello bad", becomes "hello ***", and positions 6 to 8 of the
        /// original give "Hello ***".
        /// </summary>
        public string FilterBanMsg(string msg)
        {
            string retMsg = msg;
            string message = msg.ToLower();

            foreach (KeyValuePair<string, BanChatWordsTable> item in _banChatWordsTables)
            {
                if (message.Contains(item.Value.bannedword.ToLower()))
                {
                    string strStarz = MakeStarStr(item.Value.bannedword.Length);
                    // Replace swaps every occurrence, and later banned words are searched in the
                    // already masked text.
                    message = message.Replace(item.Value.bannedword.ToLower(), strStarz);
                }
            }

            for (int i = 0; i < message.Length; ++i)
            {
                if (message[i] == '*')
                {
                    retMsg = ReplaceAt(retMsg, i, '*');
                }
            }
            return retMsg;
        }

        /// <summary>
        /// Builds a new string with one character swapped; an index outside the string throws from
        /// the array write.
        /// </summary>
        public string ReplaceAt(string input, int index, char newChar)
        {
            if (input == null)
            {
                return null;
            }
            char[] chars = input.ToCharArray();
            chars[index] = newChar;
            return new string(chars);
        }


        /// <summary>
        /// Repeats one star len times, so 3 gives "***" and 0 or a negative count gives an empty
        /// string.
        /// </summary>
        public string MakeStarStr(int len)
        {
            string strStar = "*";
            string strFormat = string.Empty;
            for (int i = 0; i < len; ++i)
            {
                strFormat = strFormat + strStar;
            }
            return strFormat;
        }

    }
}
