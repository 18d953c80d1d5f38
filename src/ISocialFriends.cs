using UnityEngine;
using System.Collections.Generic;
using RenriVo.AssistantSystem.J;
using RenriVo.Controller;

namespace RenriVo.Manager.GameService;

/// <summary>
/// Every operation reports through one callback taking a success flag and a string, so failures
/// arrive there rather than as exceptions.
/// </summary>
public interface ISocialFriends
{
    /// <summary>
    /// 로그인 여부.
    /// </summary>
    /// <value>true : 로그인, false : 로그인 하지 않음..</value>
    /// <returns>로그인 상태정보.</returns>
    bool IsAuthorized { get; }

    /// <summary>
    /// 소셜 ID
    /// </summary>
    /// <value>The social identifier.</value>
    string socialId { get; }
    
    /// <summary>
    /// 소셜 엑세스 토큰.
    /// </summary>
    /// <value>The social access token.</value>
    string socialAccessToken { get; }

	/// <summary>
	/// 소셜 플러그인에서 받아온 친구 목록.
	/// </summary>
	/// <value>친구 목록.</value>
	List<SocialUserInfo> socialFriendsInfoList { get; }
	
    /// <summary>
    /// 게임에서 사용하는 친구 정보 목록. 위(협약상 다운로드 받은 정보)에서
    /// 추출하여 필요에 따라 쿼리한 이미지가 추가됨.
    /// </summary>
    /// <value>게임서버에서 사용하는 친구 목록.</value>
    Dictionary<string, SocialUserInfo> socialGameFriendsInfoList { get; }
    
    /// <summary>
    /// 내 정보.
    /// </summary>
    /// <value>My info.</value>
    SocialUserInfo socialMyInfo { get; }

	/// <summary>
	/// 로그인.
	/// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    void Login(JWWW.DelegateCallbackDic<bool, string> callbackFunction);
    
	/// <summary>
	/// 로그아웃.
	/// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    void Logout(JWWW.DelegateCallbackDic<bool, string> callbackFunction);
	
	/// <summary>
	/// 소셜 계정의 장비에 로그인.
	/// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    void LocalUser(JWWW.DelegateCallbackDic<bool, string> callbackFunction);
	
	/// <summary>
	/// 친구 리스트 조회.
	/// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    void Friends(JWWW.DelegateCallbackDic<bool, string> callbackFunction);
    
	/// <summary>
	/// 각 소셜의 "화면에 친구"에서 승인이 필요할때 사용.
	/// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    void Unregister(JWWW.DelegateCallbackDic<bool, string> callbackFunction);

    /// <summary>
    /// 친구에게 게임R 초대 보내기(텍스트로 보냄).
    /// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    /// <param name="receiverId">받는사람 ID.</param>
    /// <param name="message">메세지.</param>
    void SendInviteGameMessage(JWWW.DelegateCallbackDic<bool, string> callbackFunction, string receiverId, string message);

    /// <summary>
    /// 친구에게 게임R 초대 보내기(텍스트와 이미지로 보냄).
    /// </summary>
    /// <param name="callbackFunction">완료 혹은 실패 시 호출할 callback 함수.</param>
    /// <param name="templateId">. 템플릿 식별자.</param>
    /// <param name="receiverId">. 받는사람 ID.</param>
    /// <param name="imagePath">. 이미지 경로.</param>
    /// <param name="message">메세지.</param>
    void SendInviteGameMessage(JWWW.DelegateCallbackDic<bool, string> callbackFunction, string templateId, string receiverId, string imagePath, string message);
}
