using System;
using System.Globalization;
using System.Runtime.CompilerServices;
using Api;
using BackEnd.Utils;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;

namespace BackEnd.Functions
{
    /// <summary>
    /// Unlike UserRank, these members are not marked Obsolete, so calls to them still compile.
    /// </summary>
    public class BackendUtils : Singleton<BackendUtils>
    {
        /// <summary>
        /// 백엔드 버전 확인
        /// </summary>
        /// <returns></returns>
        public static string __Version()
        {
            Version version = typeof(Backend).Assembly.GetName().Version;
            return version.ToString(3);
        }

        public static string __Product()
        {
            return EndpointRegistry.EnvironmentSuffix;
        }

        public string __CreateDate()
        {
            // Uses the local clock on each call and the invariant culture, so the format stays
            // yyyy-MM-dd in every locale; this is not a fixed build date.
            return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Google hash key 값을 반환합니다.
        /// </summary>
        /// <returns></returns>
        public string GetGoogleHash()
        {
            // Everything in this class below forwards to Backend.NewFunctions.Utils and returns
            // its result unchanged.
            return Backend.NewFunctions.Utils.GetGoogleHash();
        }

        /// <summary>
        /// 서버의 시간을 가져옵니다
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetServerTime()
        {
            return Backend.NewFunctions.Utils.GetServerTime();
        }

        /// <summary>
        /// 서버의 시간을 비동기로 가져옵니다
        /// </summary>
        /// <param name="callback">callback 함수</param>
        public void GetServerTime(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Utils.GetServerTime((afterCallback) =>
                {
                    callback(afterCallback);
                }
                );
        }

        /// <summary>
        /// 타겟 버전 체크
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetServerStatus()
        {
            // Despite the method name, this calls the newer project status API.
            return Backend.NewFunctions.Utils.GetProjectStatus();
        }

        /// <summary>
        /// 타겟 버전 비동기 체크
        /// </summary>
        /// <param name="callback">Backend.BackendCallback</param>
        public void GetServerStatus(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Utils.GetProjectStatus((afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 타겟 버전 체크
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetLatestVersion()
        {
            return Backend.NewFunctions.Utils.GetLatestVersion();
        }

        /// <summary>
        /// 타겟 버전 비동기 체크
        /// </summary>
        /// <param name="callback">Backend.BackendCallback</param>
        public void GetLatestVersion(Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Utils.GetLatestVersion((afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }

        /// <summary>
        /// 타겟 버전 체크
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject GetLatestVersion(VersionInfo versionInfo)
        {
            // Same request as GetLatestVersion(), but the caller's VersionInfo is passed through
            // to the newer API.
            return Backend.NewFunctions.Utils.GetLatestVersion(versionInfo);
        }

        /// <summary>
        /// 타겟 버전 비동기 체크
        /// </summary>
        /// <param name="callback">Backend.BackendCallback</param>
        public void GetLatestVersion(VersionInfo versionInfo, Backend.BackendCallback callback)
        {
            Backend.NewFunctions.Utils.GetLatestVersion(versionInfo, (afterCallback) =>
                    {
                        callback(afterCallback);
                    }
                );
        }
    }
}
