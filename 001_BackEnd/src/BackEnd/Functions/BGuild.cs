using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using Api;
using ApiRequests;
using BackEnd.GlobalSupport;
using BackEnd.Utils;
using BackendRequests;
using CountryCodes;
using LitJson;
using RequestBuilders;
using UnityEngine;

namespace BackEnd.Functions
{
    /// <summary>
    /// Guild 관련 함수
    /// </summary>
    public class BGuild : Singleton<BGuild>
    {
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount)
        {
            // The V3 create overloads call the same CreateGuild methods as V4; only the Obsolete
            // warning sets them apart.
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount);
        }

        //확장을 위한 파싱값 제공
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="param">파싱값</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, Param param)
        {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param);
        }
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="countryCode">길드 생성 국가 코드</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, CountryCode countryCode) {
            // The country-code overload without Param passes an empty Param, so the request
            // carries no extra fields.
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, new Param(), countryCode);
        }
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="param">파싱값</param>
        /// <param name="countryCode">길드 생성 국가 코드</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public BackendReturnObject CreateGuildV3(string guildName, int goodsCount, Param param, CountryCode countryCode) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, countryCode);
        }

        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public void CreateGuildV3(string guildName, int goodsCount, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount,
                delegate (BackendReturnObject afterCallback)
                {
                    // The callback wrappers pass the result on unchanged; the typed result objects
                    // are handed over as BackendReturnObject.
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        /// <param name="countryCode">길드 생성 국가 코드</param>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public void CreateGuildV3(string guildName, int goodsCount, CountryCode countryCode, Backend.BackendCallback callback) {
            // An empty Param is sent so this overload matches the form that takes param and
            // countryCode.
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, new Param(), countryCode,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="param">파싱값</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public void CreateGuildV3(string guildName, int goodsCount, Param param, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild를 생성합니다.
        /// </summary>
        /// <param name="guildName">@이름</param>
        /// <param name="goodsCount">자원 개수</param>
        /// <param name="param">파싱값</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        /// <param name="countryCode">길드 생성 국가 코드</param>
        [Obsolete("This Function is Deprecated. Please use CreateGuildV4 instead.")]
        public void CreateGuildV3(string guildName, int goodsCount, Param param, CountryCode countryCode, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, countryCode,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        //V4 함수
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount);
        }
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, Param param) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param);
        }
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, CountryCode countryCode) {
            // Unlike the V3 country-code overload, V4 does not create an empty Param and passes
            // the country code straight through.
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, countryCode);
        }
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, Param param, CountryCode countryCode) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, countryCode);
        }
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, bool isOpenGuild) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, isOpenGuild);
        }
        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, Param param, bool isOpenGuild) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, isOpenGuild);
        }

        public BackendReturnObject CreateGuildV4(string guildName, int goodsCount, Param param, bool isOpenGuild, CountryCode countryCode) {
            return Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, isOpenGuild, countryCode);
        }

        public void CreateGuildV4(string guildName, int goodsCount, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        public void CreateGuildV4(string guildName, int goodsCount, Param param, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        public void CreateGuildV4(string guildName, int goodsCount, CountryCode countryCode, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, countryCode,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        public void CreateGuildV4(string guildName, int goodsCount, Param param, CountryCode countryCode, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, countryCode,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }

        public void CreateGuildV4(string guildName, int goodsCount, bool isOpenGuild, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, isOpenGuild,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        
        public void CreateGuildV4(string guildName, int goodsCount, Param param, bool isOpenGuild, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, isOpenGuild,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }

        public void CreateGuildV4(string guildName, int goodsCount, Param param, bool isOpenGuild, CountryCode countryCode, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.CreateGuild(guildName, goodsCount, param, isOpenGuild, countryCode,
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        
        /// <summary>
        /// 특정 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetGuildInfoV4 instead.")]
        public BackendReturnObject GetGuildInfoV3(string guildIndate)
        {
            return Backend.NewFunctions.Guild.GetGuildInfoV3(guildIndate);
        }

        /// <summary>
        /// 특정 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetGuildInfoV4 instead.")]
        public void GetGuildInfoV3(string guildIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildInfoV3(guildIndate,
                delegate (GuildFunctions.BackendGuildReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }


        public BackendReturnObject GetGuildInfoV4(string guildIndate)
        {
            return Backend.NewFunctions.Guild.GetGuildInfoV4(guildIndate);
        }
        public void GetGuildInfoV4(string guildIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildInfoV4(guildIndate, 
                delegate(GuildFunctions.BackendGuildReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 자신의 Guild 정보를 조회합니다.
        /// </summary>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetMyGuildInfoV4 instead.")]
        public BackendReturnObject GetMyGuildInfoV3()
        {
            return Backend.NewFunctions.Guild.GetMyGuildInfoV3();
        }

        /// <summary>
        /// 자신의 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetMyGuildInfoV4 instead.")]
        public void GetMyGuildInfoV3(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetMyGuildInfoV3(
                delegate (GuildFunctions.BackendGuildReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        public BackendReturnObject GetMyGuildInfoV4()
        {
            return Backend.NewFunctions.Guild.GetMyGuildInfoV4();
        }
        public void GetMyGuildInfoV4(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetMyGuildInfoV4(
                delegate (GuildFunctions.BackendGuildReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다. 최초 조회 시 null 값 입력합니다.</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public BackendReturnObject GetGuildListV3(int limit, string firstKey)
        {
            // The string key is wrapped in a FirstKey object; to start from the first page, call
            // an overload without firstKey, which passes null in place of a FirstKey.
            return Backend.NewFunctions.Guild.GetAllGuildListV3(limit, new FirstKey(firstKey));
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public BackendReturnObject GetGuildListV3()
        {
            // This overload asks for 100 guilds, which the limit docs give as the maximum, not the
            // default of 10.
            return Backend.NewFunctions.Guild.GetAllGuildListV3(100, null);
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public BackendReturnObject GetGuildListV3(string firstKey)
        {
            // A page size of 100 is fixed whenever only firstKey is given.
            return Backend.NewFunctions.Guild.GetAllGuildListV3(100, new FirstKey(firstKey));
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <returns></returns>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public BackendReturnObject GetGuildListV3(int limit)
        {
            return Backend.NewFunctions.Guild.GetAllGuildListV3(limit, null);
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public void GetGuildListV3(Backend.BackendCallback callback)
        {
            // The callback form without a limit also asks for 100 guilds and starts with no first
            // key.
            Backend.NewFunctions.Guild.GetAllGuildListV3(100, null,
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public void GetGuildListV3(int limit, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetAllGuildListV3(limit, null,
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public void GetGuildListV3(string firstKey, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetAllGuildListV3(100, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 전체 Guild 정보를 조회합니다.
        /// </summary>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This Function is Deprecated. Please use GetGuildListV4 instead.")]
        public void GetGuildListV3(int limit, string firstKey, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetAllGuildListV3(limit, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        public BackendReturnObject GetGuildListV4(int limit, string firstKey) {
            return Backend.NewFunctions.Guild.GetAllGuildListV4(limit, new FirstKey(firstKey));
        }
        public BackendReturnObject GetGuildListV4() {
            // The no-argument V4 form leaves the limit and key to the underlying call, while the
            // firstKey-only form below fixes the limit at 100.
            return Backend.NewFunctions.Guild.GetAllGuildListV4();
        }
        public BackendReturnObject GetGuildListV4(string firstKey) {
            // The limit is fixed at 100 when only firstKey is given, matching the V3 behaviour.
            return Backend.NewFunctions.Guild.GetAllGuildListV4(100, new FirstKey(firstKey));
        }
        public BackendReturnObject GetGuildListV4(int limit) {
            return Backend.NewFunctions.Guild.GetAllGuildListV4(limit);
        }
        public void GetGuildListV4(Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.GetAllGuildListV4(
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        public void GetGuildListV4(int limit, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.GetAllGuildListV4(limit,
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        public void GetGuildListV4(string firstKey, Backend.BackendCallback callback) {
            // The limit is fixed at 100 here as well, so paging with firstKey alone always fetches
            // full-size pages.
            Backend.NewFunctions.Guild.GetAllGuildListV4(100, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }

        public void GetGuildListV4(int limit, string firstKey, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.GetAllGuildListV4(limit, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildListReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 가입신청합니다.
        /// </summary>
        /// <param name="guildIndate">가입신청하려는 guild의 indate</param>
        /// <returns></returns>
        public BackendReturnObject ApplyGuildV3(string guildIndate)
        {
            return Backend.NewFunctions.Guild.RequestGuildJoin(guildIndate);
        }

        /// <summary>
        /// Guild에 가입신청합니다.
        /// </summary>
        /// <param name="guildIndate">가입신청하려는 guild의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void ApplyGuildV3(string guildIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.RequestGuildJoin(guildIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild를 탈퇴합니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject WithdrawGuildV3()
        {
            return Backend.NewFunctions.Guild.WithdrawGuild();
        }

        /// <summary>
        /// Guild를 탈퇴합니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void WithdrawGuildV3(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.WithdrawGuild(
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildMemberListV3(string guildIndate, int limit, string firstKey)
        {
            // The firstKey string is wrapped in a FirstKey object; the overloads without a key
            // pass none, so they start from the first page.
            return Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, limit, new FirstKey(firstKey));
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildMemberListV3(string guildIndate)
        {
            return Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate);
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildMemberListV3(string guildIndate, string firstKey)
        {
            // The page size is fixed at 100 when only firstKey is given.
            return Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, 100, new FirstKey(firstKey));
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildMemberListV3(string guildIndate, int limit)
        {
            return Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, limit);
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildMemberListV3(string guildIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate,
                delegate (GuildFunctions.BackendGuildMemberListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildMemberListV3(string guildIndate, string firstKey, Backend.BackendCallback callback)
        {
            // The callback form with only firstKey also fixes the page size at 100.
            Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, 100, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildMemberListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildMemberListV3(string guildIndate, int limit, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, limit,
                delegate (GuildFunctions.BackendGuildMemberListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild에 소속된 멤버의 정보를 검색합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="limit">몇 개의 Guild 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="firstKey">조회 시작점이 될 이전 조회 목록의 마지막 indate입니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildMemberListV3(string guildIndate, int limit, string firstKey, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildMemberList(guildIndate, limit, new FirstKey(firstKey),
                delegate (GuildFunctions.BackendGuildMemberListReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 자신의 Guild의 정보를 수정합니다.
        /// </summary>
        /// <param name="param">수정 파라미터</param>
        /// <returns></returns>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject ModifyGuildV3(Param param)
        {
            // The version string decides which update form UpdateGuildInfo uses; only V5 is still
            // callable, because the V3 and V4 forms are marked obsolete as errors.
            return Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V3");
        }
        /// <summary>
        /// 자신의 Guild의 정보를 수정합니다.
        /// </summary>
        /// <param name="param">수정 파라미터</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public void ModifyGuildV3(Param param, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V3",
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }


        /// <summary>
        /// 자신의 Guild의 정보를 수정합니다.
        /// </summary>
        /// <param name="param">수정 파라미터</param>
        /// <returns></returns>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject ModifyGuildV4(Param param)
        {
            return Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V4");
        }
        /// <summary>
        /// 자신의 Guild의 정보를 수정합니다.
        /// </summary>
        /// <param name="param">수정 파라미터</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void ModifyGuildV4(Param param, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V4",
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        public BackendReturnObject ModifyGuildV5(Param param) {
            // The same Param shape is sent as in V3 and V4; only the "V5" version string differs.
            return Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V5");
        }
        public void ModifyGuildV5(Param param, Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.UpdateGuildInfo(param, "V5",
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild의 자원을 조회합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildGoodsByIndateV3(string guildIndate)
        {
            return Backend.NewFunctions.Guild.GetGuildCurrency(guildIndate);
        }

        /// <summary>
        /// Guild의 자원을 조회합니다.
        /// </summary>
        /// <param name="guildIndate">조회하려는 guild의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildGoodsByIndateV3(string guildIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildCurrency(guildIndate,
                delegate (GuildFunctions.BackendGuildGoodsReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Builds the signed request shared by every donate and use overload; the int amount is
        /// written with the invariant culture so the server always sees plain digits without group
        /// separators.
        /// </summary>
        private SignedRequest ContributeGoodsV3(BackEnd.goodsType type, int amount, GoodsEnums.GoodsAction action, string version)
        {
            // Starts at the V3 donate endpoint so that a version string other than "V3", "V4" or
            // "V5" still sends a request, and a use action with an unknown version goes to the V3
            // donate endpoint.
            ApiRequest api = EndpointRegistry.ContributeGoodsV3;
            // Any action other than donate is routed to the use endpoints, so only donate and use
            // are told apart here.
            switch (action)
            {
                case GoodsEnums.GoodsAction.donate:
                    switch (version)
                    {
                        case "V3": api = EndpointRegistry.ContributeGoodsV3; break;
                        case "V4": api = EndpointRegistry.ContributeGoodsV4; break;
                        case "V5": api = EndpointRegistry.ContributeGoodsV5; break;
                    }
                    break;
                default:
                    switch (version)
                    {
                        case "V3": api = EndpointRegistry.UseGoodsV3; break;
                        case "V4": api = EndpointRegistry.UseGoodsV4; break;
                        case "V5": api = EndpointRegistry.UseGoodsV5; break;
                    }
                    break;
            }
            try
            {
                var param = new Param();

                // The goods type goes out as the lower-cased enum name, so renaming an enum member
                // changes the value the server receives.
                param.Add("goodsType", type.ToString().ToLower());
                // Formats with the invariant culture so the amount does not pick up the device
                // locale; 1234 is sent as "1234" on every device.
                string amountString = amount.ToString(CultureInfo.InvariantCulture);
                param.Add("amount", amountString);
                // The type field repeats the action already chosen by the endpoint, so the two
                // must stay in step when a new action is added.
                if (action == GoodsEnums.GoodsAction.donate)
                {
                    param.Add("type", "donate");
                }
                else
                {
                    param.Add("type", "use");
                }

                // Errors from building the parameters are turned into an error request below, so
                // callers get a result object instead of an exception.
                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), null);
            }
            catch (Exception e)
            {
                // A failure while building the request is reported as a 400 BadRequestException
                // carrying the exception message, and nothing is thrown to the caller.
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        //amount를 double로 받는 함수.
        private SignedRequest ContributeGoodsV3(BackEnd.goodsType type, double amount, GoodsEnums.GoodsAction action, string version)
        {
            // Same endpoint selection as the int overload, including the fallback to the V3 donate
            // endpoint for an unknown version.
            ApiRequest api = EndpointRegistry.ContributeGoodsV3;
            switch (action)
            {
                case GoodsEnums.GoodsAction.donate:
                    switch (version)
                    {
                        case "V3": api = EndpointRegistry.ContributeGoodsV3; break;
                        case "V4": api = EndpointRegistry.ContributeGoodsV4; break;
                        case "V5": api = EndpointRegistry.ContributeGoodsV5; break;
                    }
                    break;
                default:
                    switch (version)
                    {
                        case "V3": api = EndpointRegistry.UseGoodsV3; break;
                        case "V4": api = EndpointRegistry.UseGoodsV4; break;
                        case "V5": api = EndpointRegistry.UseGoodsV5; break;
                    }
                    break;
            }
            try
            {
                var param = new Param();

                param.Add("goodsType", type.ToString().ToLower());
                // A double amount is turned into an invariant string by the shared formatter, so a
                // decimal point is used no matter what the device locale is.
                param.Add("amount", NumberFormatting.NumberFormatter.FormatDouble(amount));
                if (action == GoodsEnums.GoodsAction.donate)
                {
                    param.Add("type", "donate");
                }
                else
                {
                    param.Add("type", "use");
                }

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        /// <summary>
        /// Guild에 자원을 기부합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">기부할 자원의 수량을 설정합니다.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public BackendReturnObject ContributeGoodsV3(goodsType type, int amount)
        {
            // These obsolete int overloads still build through the shared helper with the "V3"
            // version string, so they stay on the V3 donate endpoint.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V3"), true);
        }
        /// <summary>
        /// Guild에 자원을 기부합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">기부할 자원의 수량을 설정합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public void ContributeGoodsV3(goodsType type, int amount, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V3"),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);

        }
        /// <summary>
        /// Guild에 자원을 기부합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">기부할 자원의 수량을 설정합니다.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public BackendReturnObject ContributeGoodsV4(goodsType type, int amount)
        {
            // Same helper as the V3 overload, but the "V4" string selects the V4 donate endpoint.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V4"), true);
        }
        /// <summary>
        /// Guild에 자원을 기부합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">기부할 자원의 수량을 설정합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public void ContributeGoodsV4(goodsType type, int amount, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V4"),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// Only the version string differs from the V3 and V4 wrappers; "V5" selects the V5 donate
        /// endpoint.
        /// </summary>
        public BackendReturnObject ContributeGoodsV5(goodsType type, int amount) {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V5"), true);
        }
        public void ContributeGoodsV5(goodsType type, int amount, Backend.BackendCallback callback) {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V5"),
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// The double overload goes through the double helper, so a fractional amount is kept and
        /// sent as an invariant string.
        /// </summary>
        public BackendReturnObject ContributeGoodsV5(goodsType type, double amount) {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V5"), true);
        }
        public void ContributeGoodsV5(goodsType type, double amount, Backend.BackendCallback callback) {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.donate, "V5"),
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// Guild 이름을 검색하여 indate를 조회합니다.
        /// </summary>
        /// <param name="guildName">guild의 이름</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildIndateByGuildNameV3(string guildName)
        {
            // Without allGroup, the search is limited to the caller's group (false).
            return Backend.NewFunctions.Guild.GetGuildInDateByGuildName(guildName, false);
        }
        /// <summary>
        /// Guild 이름을 검색하여 indate를 조회합니다.
        /// </summary>
        /// <param name="guildName">guild의 이름</param>
        /// <param name="allGroup">조회 기준이 되는 그룹 여부. 해당 값을 True로 입력하면 검색 범위가 해당 그룹에 한정되지 않고 전체 그룹에서 검색이 되며, False로 입력하면 검색 범위가 해당 그룹으로 한정됩니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetGuildIndateByGuildNameV3(string guildName, bool allGroup)
        {
            return Backend.NewFunctions.Guild.GetGuildInDateByGuildName(guildName, allGroup);
        }

        /// <summary>
        /// Guild 이름을 검색하여 indate를 조회합니다.
        /// </summary>
        /// <param name="guildName">guild의 이름</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildIndateByGuildNameV3(string guildName, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildInDateByGuildName(guildName, false,
                delegate (GuildFunctions.BackendGuildInDateReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild 이름을 검색하여 indate를 조회합니다.
        /// </summary>
        /// <param name="guildName">guild의 이름</param>
        /// <param name="allGroup">조회 기준이 되는 그룹 여부. 해당 값을 True로 입력하면 검색 범위가 해당 그룹에 한정되지 않고 전체 그룹에서 검색이 되며, False로 입력하면 검색 범위가 해당 그룹으로 한정됩니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetGuildIndateByGuildNameV3(string guildName, bool allGroup, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildInDateByGuildName(guildName, allGroup,
                delegate (GuildFunctions.BackendGuildInDateReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 자신의 Guild 자원을 조회합니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetMyGuildGoodsV3()
        {
            return Backend.NewFunctions.Guild.GetMyGuildCurrency();
        }

        /// <summary>
        /// 자신의 Guild 자원을 조회합니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetMyGuildGoodsV3(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetMyGuildCurrency(
                delegate (GuildFunctions.BackendGuildGoodsReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// 가입 승인을 설정합니다.
        /// </summary>
        /// <param name="immediateFlag">가입 승인 설정값</param>
        /// <returns></returns>
        public BackendReturnObject SetRegistrationValueV3(bool immediateFlag)
        {
            return Backend.NewFunctions.Guild.EnableAutoApproveGuildJoinRequest(immediateFlag);
        }

        /// <summary>
        /// 가입 승인을 설정합니다.
        /// </summary>
        /// <param name="immediateFlag">가입 승인 설정값</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void SetRegistrationValueV3(bool immediateFlag, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.EnableAutoApproveGuildJoinRequest(immediateFlag,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild 길드장을 변경합니다.
        /// </summary>
        /// <param name="gamerIndate">위임받을 게이머의 indate</param>
        /// <returns></returns>
        public BackendReturnObject NominateMasterV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.ChangeGuildMaster(gamerIndate);
        }

        /// <summary>
        /// Guild 길드장을 변경합니다.
        /// </summary>
        /// <param name="gamerIndate">위임받을 게이머의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void NominateMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.ChangeGuildMaster(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild 길드장 지위를 탈취합니다.
        /// </summary>
        public BackendReturnObject ClaimGuildMaster() {
            return Backend.NewFunctions.Guild.ClaimGuildMaster();
        }

        /// <summary>
        /// Guild 길드장 지위를 탈취합니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void ClaimGuildMaster(Backend.BackendCallback callback) {
            Backend.NewFunctions.Guild.ClaimGuildMaster(
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild 보조길드장을 임명합니다.
        /// </summary>
        /// <param name="gamerIndate">보조길드장을 임명할 게이머의 indate</param>
        /// <returns></returns>
        public BackendReturnObject NominateViceMasterV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.ChangeViceGuildMaster(gamerIndate);
        }

        /// <summary>
        /// Guild 보조길드장을 임명합니다.
        /// </summary>
        /// <param name="gamerIndate">보조길드장을 임명할 게이머의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void NominateViceMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.ChangeViceGuildMaster(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild 보조길드장 직위를 해임합니다.
        /// </summary>
        /// <param name="gamerIndate">보조길드장을 해임할 게이머의 indate</param>
        /// <returns></returns>
        public BackendReturnObject ReleaseViceMasterV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.RemoveViceGuildMaster(gamerIndate);
        }

        /// <summary>
        /// Guild 보조길드장 직위를 해임합니다.
        /// </summary>
        /// <param name="gamerIndate">보조길드장을 해임할 게이머의 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void ReleaseViceMasterV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.RemoveViceGuildMaster(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 자원을 사용합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">소진할 자원의 수량을 설정합니다.</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public BackendReturnObject UseGoodsV3(goodsType type, int amount)
        {
            // Uses the same helper as donation; the use action selects the UseGoods endpoint and
            // sets the type field to "use".
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V3"), true);
        }

        /// <summary>
        /// Guild에 자원을 사용합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">소진할 자원의 수량을 설정합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is no longer supported.", true)]
        public void UseGoodsV3(goodsType type, int amount, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V3"),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);
        }
        /// <summary>
        /// Guild에 자원을 사용합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">소진할 자원의 수량을 설정합니다.</param>
        /// <returns></returns>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public BackendReturnObject UseGoodsV4(goodsType type, int amount)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V4"), true);
        }
        /// <summary>
        /// Guild에 자원을 사용합니다.
        /// </summary>
        /// <param name="type">자원의 종류를 설정합니다.</param>
        /// <param name="amount">소진할 자원의 수량을 설정합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        [Obsolete("This method is no longer supported.", true)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void UseGoodsV4(goodsType type, int amount, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V4"),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// The "V5" string selects the V5 use endpoint; any other string would send the request
        /// somewhere else.
        /// </summary>
        public BackendReturnObject UseGoodsV5(goodsType type, int amount) {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V5"), true);
        }
        public void UseGoodsV5(goodsType type, int amount, Backend.BackendCallback callback) {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V5"),
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// The double amount reaches the server with its fractional part kept.
        /// </summary>
        public BackendReturnObject UseGoodsV5(goodsType type, double amount) {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V5"), true);
        }
        public void UseGoodsV5(goodsType type, double amount, Backend.BackendCallback callback) {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.ContributeGoodsV3(type, amount, GoodsEnums.GoodsAction.use, "V5"),
                delegate (BackendReturnObject afterCallback) {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// The country code goes in the request path, not in a body parameter.
        /// </summary>
        private SignedRequest CountryCodeRequest(CountryCode code)
        {
            ApiRequest api = EndpointRegistry.UpdateGuildCountryCodeV3;
            try
            {
                // Looks up the two-letter code for the enum value; a value missing from the table
                // throws, and the catch turns that into a 400 error request.
                var countryCode = CountryCodeNames.Alpha2Codes[code];

                // The code is passed as the only path argument of the request.
                return RequestFactory.CreateAuthorizedRequest(api, new object[] { countryCode });
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        public BackendReturnObject UpdateCountryCodeV3(CountryCode code)
        {
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.CountryCodeRequest(code), true);
        }
        public void UpdateCountryCodeV3(CountryCode code, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.CountryCodeRequest(code),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);
        }

        /// <summary>
        /// Sends the new name as the "guildName" body field.
        /// </summary>
        private SignedRequest GuildNameRequest(string guildName)
        {
            ApiRequest api = EndpointRegistry.UpdateGuildName;
            try
            {
                var param = new Param();
                // A null or empty name is not checked here, so the server decides whether to
                // accept it.
                param.Add("guildName", guildName);

                return RequestFactory.CreateAuthorizedBodyRequest<SortedList>(api, param.GetValue(), null);
            }
            catch (Exception e)
            {
                return RequestFactory.CreateErrorRequest(api, 400, "BadRequestException", e.Message);
            }
        }

        public BackendReturnObject UpdateGuildName(string guildName)
        {
            // The request is built before sending; if building fails, the error request is sent,
            // and the caller receives the failure in the returned object.
            return Backend.GetRequestSender().SendRequest<BackendReturnObject>(this.GuildNameRequest(guildName), true);
        }
        public void UpdateGuildName(string guildName, Backend.BackendCallback callback)
        {
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(this.GuildNameRequest(guildName),
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                }, true);
        }


        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetApplicantsV3()
        {
            return Backend.NewFunctions.Guild.GetGuildJoinRequestList();
        }
        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <param name="limit">몇 개의 가입신청 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetApplicantsV3(int limit)
        {
            return Backend.NewFunctions.Guild.GetGuildJoinRequestList(limit);
        }
        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <param name="limit">몇 개의 가입신청 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="offset">조회를 시작할 위치를 설정합니다. offset이 0이면 최근의 가입자부터 조회됩니다.  ex) offset이 15이면 최근의 가입자 목록에서 15번째 가입받은 사람부터 조회가 시작됩니다.</param>
        /// <returns></returns>
        public BackendReturnObject GetApplicantsV3(int limit, int offset)
        {
            // offset counts from the most recent applicant; offset 0 starts at the newest one.
            return Backend.NewFunctions.Guild.GetGuildJoinRequestList(limit, offset);
        }
        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetApplicantsV3(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildJoinRequestList(
                delegate (GuildFunctions.BackendGuildJoinRequestReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <param name="limit">몇 개의 가입신청 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetApplicantsV3(int limit, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildJoinRequestList(limit,
                delegate (GuildFunctions.BackendGuildJoinRequestReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
        /// <summary>
        /// Guild에 가입신청한 사용자 목록을 불러옵니다.
        /// </summary>
        /// <param name="limit">몇 개의 가입신청 리스트를 가져올 것인지 설정합니다. 기본값 10 | 최대 100까지 가능합니다.</param>
        /// <param name="offset">조회를 시작할 위치를 설정합니다. offset이 0이면 최근의 가입자부터 조회됩니다.  ex) offset이 15이면 최근의 가입자 목록에서 15번째 가입받은 사람부터 조회가 시작됩니다.</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void GetApplicantsV3(int limit, int offset, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.GetGuildJoinRequestList(limit, offset,
                delegate (GuildFunctions.BackendGuildJoinRequestReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 가입신청한 사용자의 가입을 승인합니다.
        /// </summary>
        /// <param name="gamerIndate">가입승인하려는 게이머 indate</param>
        /// <returns></returns>
        public BackendReturnObject ApproveApplicantV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.ApproveGuildJoinRequest(gamerIndate);
        }
        /// <summary>
        /// Guild에 가입신청한 사용자의 가입을 승인합니다.
        /// </summary>
        /// <param name="gamerIndate">가입승인하려는 게이머 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void ApproveApplicantV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.ApproveGuildJoinRequest(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 가입신청한 사용자의 가입을 거절합니다.
        /// </summary>
        /// <param name="gamerIndate">가입거절하려는 게이머 indate</param>
        /// <returns></returns>
        public BackendReturnObject RejectApplicantV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.DeclineGuildJoinRequest(gamerIndate);
        }

        /// <summary>
        /// Guild에 가입신청한 사용자의 가입을 거절합니다.
        /// </summary>
        /// <param name="gamerIndate">가입거절하려는 게이머 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void RejectApplicantV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.DeclineGuildJoinRequest(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }

        /// <summary>
        /// Guild에 소속된 멤버를 추방합니다.
        /// </summary>
        /// <param name="gamerIndate">추방하려는 게이머 indate</param>
        /// <returns></returns>
        public BackendReturnObject ExpelMemberV3(string gamerIndate)
        {
            return Backend.NewFunctions.Guild.KickGuildMember(gamerIndate);
        }
        /// <summary>
        /// Guild에 소속된 멤버를 추방합니다.
        /// </summary>
        /// <param name="gamerIndate">추방하려는 게이머 indate</param>
        /// <param name="callback">비동기 처리 이후 반환 함수</param>
        public void ExpelMemberV3(string gamerIndate, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Guild.KickGuildMember(gamerIndate,
                delegate (BackendReturnObject afterCallback)
                {
                    callback(afterCallback);
                });
        }
    }
}
