namespace RenriVo.AssistantSystem.J
{
    public partial class JWWW
    {
        /// <summary>
        /// The "error" code of a game server reply (see JWWW), as this client and its server number them.
        /// 0 is success; NetworkManager.CheckServerError treats OtherSession (the session is open elsewhere:
        /// quit) and SessionExpiredPg (the PG notice: reload) apart. A code not listed gets the Unknown message.
        /// </summary>
        public enum ServerErrorType
        {
            NONE = 0,
            // The scripts read success under all of these names.
            Succeed = NONE, SUCCESS = NONE, Success = NONE, None = NONE, DONE = NONE, OK = NONE, Ok = NONE, NO = NONE,
            NO_ERROR = NONE, FINE = NONE, ERROR_SUCCESS = NONE, SERVER_ERROR_NONE = NONE, SERVER_ERROR_SUCCESS = NONE,
            SERVER_ERRORTYPE_OK = NONE, NETWORK_OK = NONE, COMMON_NONE = NONE,

            Unknown = 1,
            InvalidParameter = 2,
            InvalidUid = 3,
            InvalidGameObject = 4,
            InvalidLeague = 5,
            InvalidActionLog = 6,
            AccessTokenError = 7,
            AuthInvalidHash = 8,
            AuthNotFIndHash = 9,

            SessionFailed = 3000,
            InvalidSession = 3001,
            ExpiredSession = 3002,
            OtherSession = 3003,
            SessionExpiredPg = 3004,

            MongoDBFailed = 4000,
            MongoDBReadFailed = 4001,
            MongoDBWriteFailed = 4002,
            CannotFindGamedata = 4003,
            SynchronizeFailed = 4004,
            ComparingGamedataFailed = 4005,
            GameDataDiff = 4006,

            NIcknameOutofRange = 5000,
            NicknameBannedWord = 5001,
            NotEnoughGem = 5002,
            NotEnoughEmblem = 5003,
            CannotHarvestYet = 5004,
            AlreadyPurchasedItem = 5005,
            PurchaseExceededCount = 5006,
            PurchaseNotEnoughProduct = 5007,
            InboxObjectNotFound = 5008,
            InboxObjectExpired = 5009,
            SpecialMissionTicketFull = 5010,
            FriendMaxCount = 5011,

            MatchingOnline = 6000,
            MatchingShield = 6001,
            MatchingAlreadyBeenAttacked = 6002,
            WinningStreakAlreadyExpired = 6003,
            WinningStreakCannotStartNextChallengeYet = 6004,
            DefenseRewardError = 6005,
            DefenseRewardDuplicated = 6006,
            DefenseRewardInvalid = 6007,
            DefenseRewardOutOfMax = 6008,

            GuildNoSuchGuild = 7000,
            GuildNotInMember = 7001,
            GuildWarNonGuildMember = 7002,
            GuildWarAlreadyRegistered = 7003,
            CampNoAvailableGuildTroop = 7004,
            CampExceedGuildTroopCapacity = 7005,
        }
    }

    public static class ServerErrorTypeExtension
    {
        public static bool IsError(this JWWW.ServerErrorType errorType)
        {
            return errorType != JWWW.ServerErrorType.NONE;
        }
    }
}
