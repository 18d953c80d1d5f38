/*
 * Keeps a player's profile fields along with a version number. Only the nickname and the version
 * are written to or read from the stored dictionary; gender, phone number and account are held
 * only in memory here. ArrangeData fills in a default nickname from the owner's user id when none
 * is set.
 */
using System.Collections.Generic;
using MiniJSON;
using Beebyte.Obfuscator;

namespace Player.Profile
{
    public class ProfileData : BaseData
    {
        #region Types
        [Skip]
        public enum GenderType
        {
            /// <summary>
            /// Numeric values follow the declaration order, so NONE is 0 and is also the value of
            /// an unset _gender.
            /// </summary>
            NONE,           // 0
            MALE,           // 1
            FEMALE          // 2
        }
        #endregion Types

        #region Fields
        GenderType _gender;
        
        string _nickname = string.Empty;
        string _phoneNumber = string.Empty;
        string _account = string.Empty;
        #endregion Fields

        #region Properties

        public GenderType gender
        {
            get { return _gender; }
            set { _gender = value; }
        }

        public string nickname
        {
            get { return _nickname; }
            set { _nickname = value; }
        }

        public string phoneNumber
        {
            get { return _phoneNumber; }
            set { _phoneNumber = value; }
        }

        public string account
        {
            get { return _account; }
            set { _account = value; }
        }
        #endregion Properties

        #region Constructors
        /// <summary>
        /// 생성
        /// </summary>
        public ProfileData(PlayerData playerData)
        {
            this.playerData = playerData;
            // The version starts at 100 and is overwritten by a stored "VER" when one is present.
            this.version = 100;
        }



        #endregion Constructors

        #region Methods
        /// <summary>
        /// 초기화
        /// </summary>
        public override void ArrangeData() 
        {
            // Runs after loading keep a loaded nickname. For userId 42 with no nickname, the
            // result is "player42".
            if (string.IsNullOrEmpty(nickname))
            {
                nickname = "player" + playerData.userId.ToString();
            }
        }

        /// <summary>
        /// 게임 초기화
        /// </summary>
        public override void ResetGamePlayData()
        {

        }

        /// <summary>
        /// 직렬화
        /// </summary>
        public override Dictionary<string, object> Serialize()
        {
            return new Dictionary<string, object> {
                {"NICKNAME", nickname },
                {"VER", version }
            };
        }

        /// <summary>
        /// 유저 프로필 역직렬화(조회)
        /// </summary>
        public override void Deserialize(Dictionary<string, object> profileList)
        {
            // A null dictionary leaves all fields unchanged.
            if (profileList != null)
            {
                try
                {
                    // VER is read before NICKNAME. If reading the nickname raises
                    // KeyNotFoundException, the new version is kept and the nickname stays as it
                    // was.
                    if (profileList.ContainsKey("VER"))
                    {
                        version = profileList.GetInt("VER");
                    }

                    nickname = profileList.GetString("NICKNAME");
                }
                catch (KeyNotFoundException)
                {
                }
            }
        }
        #endregion Methods
    }
}
