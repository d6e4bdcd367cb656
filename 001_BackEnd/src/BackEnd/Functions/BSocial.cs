using BackEnd.Utils;

using LitJson;

using UnityEngine;

namespace BackEnd.Functions {
    /// <summary>
    /// Thin facade over Backend.NewFunctions.Player; each lookup comes as a blocking overload that
    /// returns the result and a callback overload that forwards it unchanged.
    /// </summary>
    public class BSocial : Singleton<BSocial>
    {
        #region [Social 인지공유] UserInfo 조회
        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다.<br />
        /// </summary>
        /// <param name="gamerInDate">가져올 유저의 inDate (Player In Date of the user to get)</param>
        /// <returns>
        /// inDate(user inDate), nickname, level, stateMessage, score, exp, contribution,
        /// countryCode, guildInDate(user guild inDate), guildInfo{ guildName, mark{ mark, color, bgFigure, bgColor }}, guildMarkInfo[]{ information }
        /// </returns>
        public BackendReturnObject GetUserInfoByInDateV2(string gamerInDate)
        {
            // The V2 and non-V2 pairs call different Player functions, so switching a caller
            // between them changes which server call runs, not just the name.
            return Backend.NewFunctions.Player.GetPlayerInfoByInDateV2(gamerInDate); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다. / With version 5.13.4 or later, this feature will adopt a new function(GetPlayerInfoByInDateV2)<br />
        /// </summary>
        /// <param name="gamerInDate">가져올 유저의 inDate (Player In Date of the user to get)</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetUserInfoByInDateV2(string gamerInDate, Backend.BackendCallback callback)
        {
            // The lambda only narrows the typed result to the plain callback; the callback runs
            // whenever the Player call invokes it, on whatever thread that is.
            Backend.NewFunctions.Player.GetPlayerInfoByInDateV2(gamerInDate, (PlayerFunctions.BackendOtherPlayerReturnObject bro) =>
            {
                // No null check here, so a null callback throws only when the result arrives, not
                // at the call site.
                callback(bro);
            });
        }

        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다.<br />
        /// </summary>
        /// <param name="nickName">가져올 유저의 닉네임 (Nickname of the user to get)</param>
        /// <returns>
        /// inDate(user inDate), nickname, level, stateMessage, score, exp, contribution,
        /// countryCode, guildInDate(user guild inDate), guildInfo{ guildName, mark{ mark, color, bgFigure, bgColor }}, guildMarkInfo[]{ information }
        /// </returns>
        public BackendReturnObject GetUserInfoByNickNameV2(string nickName)
        {
            // Lookup by nickname goes through the DisplayName function, so the argument is passed
            // as a display name with no local trimming or validation.
            return Backend.NewFunctions.Player.GetPlayerInfoByDisplayNameV2(nickName); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다. / With version 5.13.4 or later, this feature will adopt a new function(GetPlayerInfoByDisplayNameV2)<br />
        /// </summary>
        /// <param name="nickName">가져올 유저의 닉네임 (Nickname of the user to get)</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetUserInfoByNickNameV2(string nickName, Backend.BackendCallback callback)
        {
            // Same forwarding as the inDate overload; the other-player result object is handed on
            // as a BackendReturnObject.
            Backend.NewFunctions.Player.GetPlayerInfoByDisplayNameV2(nickName, (PlayerFunctions.BackendOtherPlayerReturnObject bro) =>
            {
                callback(bro);
            });
        }

        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다.
        /// </summary>
        /// <param name="gamerInDate">가져올 유저의 inDate (Player In Date of the user to get)</param>
        /// <returns>
        /// inDate(user inDate), nickname, level, stateMessage, score, exp, contribution,
        /// countryCode, guildInDate(user guild inDate), guildInfo{ guildName, mark{ mark, color, bgFigure, bgColor }}, guildMarkInfo[]{ information }
        /// </returns>
        public BackendReturnObject GetUserInfoByInDate(string gamerInDate)
        {
            return Backend.NewFunctions.Player.GetPlayerInfoByInDate(gamerInDate); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다. / With version 5.13.4 or later, this feature will adopt a new function(GetPlayerInfoByInDate)<br />
        /// </summary>
        /// <param name="gamerInDate">가져올 유저의 inDate (Player In Date of the user to get)</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetUserInfoByInDate(string gamerInDate, Backend.BackendCallback callback)
        {
            // Forwards to the non-V2 inDate lookup; keep it separate from the V2 overload above.
            Backend.NewFunctions.Player.GetPlayerInfoByInDate(gamerInDate, (PlayerFunctions.BackendOtherPlayerReturnObject bro) =>
            {
                callback(bro);
            });
        }

        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다.
        /// </summary>
        /// <param name="nickName">가져올 유저의 닉네임 (Nickname of the user to get)</param>
        /// <returns>
        /// inDate(user inDate), nickname, level, stateMessage, score, exp, contribution,
        /// countryCode, guildInDate(user guild inDate), guildInfo{ guildName, mark{ mark, color, bgFigure, bgColor }}, guildMarkInfo[]{ information }
        /// </returns>
        public BackendReturnObject GetUserInfoByNickName(string nickName)
        {
            return Backend.NewFunctions.Player.GetPlayerInfoByDisplayName(nickName); // 뉴 펑션으로 변경되었습니다.
        }
        /// <summary>
        /// 서버에 저장되어 있는 데이터를 받아옵니다. / With version 5.13.4 or later, this feature will adopt a new function(GetPlayerInfoByDisplayName)<br />
        /// </summary>
        /// <param name="nickName">가져올 유저의 닉네임 (Nickname of the user to get)</param>
        /// <param name="callback">처리 결과 함수</param>
        public void GetUserInfoByNickName(string nickName, Backend.BackendCallback callback)
        {
            // The non-V2 nickname lookup also maps to the DisplayName function, not a separate
            // nickname call.
            Backend.NewFunctions.Player.GetPlayerInfoByDisplayName(nickName, (PlayerFunctions.BackendOtherPlayerReturnObject bro) =>
            {
                callback(bro);
            });
        }
        #endregion
    }
}
