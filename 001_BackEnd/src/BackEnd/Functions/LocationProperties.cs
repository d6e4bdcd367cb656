/*
 * Stores the player's city, country, region and language. These are either set by hand or loaded
 * by a two-step server lookup whose final response carries them in cloudfront-viewer headers, with
 * the language taken from the current culture. All four values and a load flag are written under
 * one lock, together with a version counter. Manual settings and blocking updates increase the
 * counter. Callback updates capture it before sending and drop their result if it changed
 * meanwhile, so a late response cannot overwrite a newer setting. CreateLocationParam exposes the
 * stored values as a request parameter once any location is loaded.
 */
using Api;
using ApiRequests;
using ApiResponses;
using BackEnd;
using LitJson;
using BackEnd.Utils;
using BackendRequests;
using HttpMethods;
using RequestBuilders;
using System;
using System.Collections;
using System.Collections.Generic ;
using System.Globalization ;

namespace BackEnd.Functions
{
    /// <summary>
    /// 지역설정을 위한 클래스입니다 <br/>
    /// LocationProperties.Instance.UpdateLocationProperties() <br/>
    /// LocationProperties.Instance.UpdateLocationProperties(BackendCallback callback) <br/>
    /// 해당함수를 통해 초기화 해주세요<br/>
    /// <br/>
    /// 언어설정을 위해서는 <br/>
    /// CustomizeLocationProperties(string city, string country, string region, string language)를 사용하여 <br/>
    /// 설정해 주세요<br/>
    /// </summary>
    public class LocationProperties : BackEnd.Utils.Singleton<LocationProperties>
    {
        /// <summary>
        /// CloudFront에서 읽어온 도시
        /// </summary>
        public string City
        {
            get => city;
            private set => city = value;
        }

        /// <summary>
        /// CloudFront에서 읽어온 국가
        /// </summary>
        public string Country
        {
            get => country;
            private set => country = value;
        }

        /// <summary>
        /// CloudFront에서 읽어온 지역
        /// </summary>
        public string Region
        {
            get => region;
            private set => region = value;
        }

        /// <summary>
        /// 현재 언어
        /// </summary>
        public string Language
        {
            get => language;
            private set => language = value;
        }

        /// <summary>
        /// 지역 설정 여부
        /// </summary>
        public bool IsLoadLocation
        {
            get => isLoadLocation;
            private set => isLoadLocation = value;
        }

        /// <summary>
        /// 특정 지역과 언어를 설정해줍니다.
        /// </summary>
        /// <param name="city"></param>
        /// <param name="country"></param>
        /// <param name="region"></param>
        /// <param name="language">지원하지 않는 언어의 경우 예외 발생</param>
        public void CustomizeLocationProperties(string city, string country, string region, string language)
        {
            // The language must already be the canonical culture name. For example, ko-KR passes,
            // while ko-kr resolves to ko-KR, no longer matches the input, and throws before
            // anything is stored.
            string languageCode = System.Globalization.CultureInfo.GetCultureInfo(language).Name;
            if (languageCode != language)
            {
                throw new Exception($"Invalid Language : {language}(Native Language is {languageCode})");
            }

            // All fields change together under the lock. The counter increase makes any callback
            // update already in flight discard its response.
            lock (lockObject)
            {
                this.city = city;
                this.country = country;
                this.region = region;
                this.language = language;
                this.isLoadLocation = true;
                updateSubscribeCount++;
            }
            DebugLogging.Logger.LogMessage($"LocationProperties is Success : \nCity : {city}\nCountry : {country}\nRegion : {region}\nLanguage : {language}");
        }
        /// <summary>
        /// Guards the four location fields, the load flag and the version counter as one unit.
        /// </summary>
        readonly object lockObject = new object();
        /// <summary>
        /// Version of the stored location. Manual settings and blocking updates increase it, and
        /// callback updates compare against it before applying.
        /// </summary>
        long updateSubscribeCount = 0;
        /// <summary>
        /// Property getters read these volatile fields without taking the lock, so reading several
        /// properties in a row may mix values from two updates. CreateLocationParam takes the lock
        /// to get a consistent set.
        /// </summary>
        volatile string city;
        volatile string country;
        volatile string region;
        volatile string language;
        /// <summary>
        /// Becomes true when any location is stored. No code in this class sets it back to false.
        /// </summary>
        volatile bool isLoadLocation;

        public LocationProperties() : base()
        {
            // Fields start as empty strings rather than null, so the properties return empty text
            // until a location is loaded.
            city = string.Empty;
            country = string.Empty;
            region = string.Empty;
            language = string.Empty;
        }

        /// <summary>
        /// Returns null until a location has been loaded, so callers can tell there is nothing to
        /// send. Otherwise it returns a Param with country, region, city and language, copied in
        /// one locked snapshot.
        /// </summary>
        internal Param CreateLocationParam()
        {
            lock (lockObject)
            {
                if (!isLoadLocation)
                {
                    return null;
                }

                Param locationParam = new Param();
                locationParam.Add("country", country);
                locationParam.Add("region", region);
                locationParam.Add("city", city);
                locationParam.Add("language", language);
                return locationParam;
            }
        }

        /// <summary>
        /// A null subscribeCount marks a blocking update: it always applies and increases the
        /// version. A value marks a callback update: it applies only if the version still equals
        /// the captured one, and it leaves the version unchanged.
        /// </summary>
        internal void ApplyLocationResponse(ApiResponse info, long? subscribeCount = null)
        {
            // A failed response leaves the stored location untouched. The caller reports the
            // failure through CreateBRO.
            if (!info.IsSuccess())
            {
                return;
            }

            // The language comes from the current culture. If that name is not canonical, the
            // exception goes to the caller, which turns it into a 400 result.
            string currentLanguage = System.Globalization.CultureInfo.CurrentCulture.Name;
            string languageCode = System.Globalization.CultureInfo.GetCultureInfo(currentLanguage).Name;
            if (languageCode != currentLanguage)
            {
                throw new Exception($"Invalid Language : {currentLanguage}(Native Language is {languageCode})");
            }

            // Headers are read before taking the lock, so the lock covers only the field writes.
            string updatedCity = info.GetHeader("cloudfront-viewer-city");
            string updatedCountry = info.GetHeader("cloudfront-viewer-country-name");
            string updatedRegion = info.GetHeader("cloudfront-viewer-country-region-name");

            lock (lockObject)
            {
                // Example: a callback update captured version 3, then CustomizeLocationProperties
                // raised it to 4. Since 3 differs from 4 the response is discarded, though the
                // caller's callback still receives a success result from CreateBRO.
                if (subscribeCount.HasValue && subscribeCount.Value != updateSubscribeCount)
                {
                    return;
                }
                city = updatedCity;
                country = updatedCountry;
                region = updatedRegion;
                language = currentLanguage;
                isLoadLocation = true;

                if (!subscribeCount.HasValue)
                {
                    updateSubscribeCount++;
                }
            }
            DebugLogging.Logger.LogMessage($"LocationProperties is Success : \nCity : {updatedCity}\nCountry : {updatedCountry}\nRegion : {updatedRegion}\nLanguage : {currentLanguage}");
        }

        /// <summary>
        /// Read under the lock so callback updates capture the same version the fields were written
        /// with.
        /// </summary>
        internal long GetLocationVersion()
        {
            lock (lockObject)
            {
                return updateSubscribeCount;
            }
        }

        /// <summary>
        /// Wraps an exception message as a result with status 400 and error code Exception.
        /// </summary>
        internal BackendReturnObject CreateErrorResult(string message)
        {
            var exceptionReturnObject = new BackendReturnObject();
            exceptionReturnObject.StatusCode = 400;
            exceptionReturnObject.ErrorCode = "Exception";
            exceptionReturnObject.Message = message;
            return exceptionReturnObject;
        }

        /// <summary>
        /// 서버에서 받은 주소로 요청을 보내 응답 헤더의 지역 정보와 현재 언어로 지역설정을 갱신합니다.
        /// </summary>
        /// <returns></returns>
        public BackendReturnObject UpdateLocationProperties()
        {
            return DoLocationRequest();
        }

        private BackendReturnObject DoLocationRequest()
        {
            // Two steps: galrirex first returns a URL, then a signed GET to that URL carries
            // the location in its response headers.
            var param = RequestFactory.CreatePublicRequest(EndpointRegistry.GetMyLocationProperties, new SortedList(), null);
            var bro = Backend.GetRequestSender().SendRequest<BackendReturnObject>(param, true);
            // A failed first request, or a reply without url, ends here. It returns 400 with the
            // first reply's message.
            if (!bro.IsSuccess() || !bro.GetJson().ContainsKey("url"))
            {
                return new BackendReturnObject()
                {
                    StatusCode = 400,
                    ErrorCode = "Exception",
                    Message = bro.Message
                };
            }

            string requestUrl = bro.GetJson()["url"].ToString();
            // The second request is a signed GET to the returned URL. The plain response is kept
            // rather than a result object because its headers carry the location.
            var headerInfo = Backend.GetRequestSender().SendRequestWithoutBro(new SignedRequest(new ApiRequest(HttpMethod2.GET, RequestOptions.None,
                    requestUrl, "Backend.NewFunctions.Utils.LoadLocalProperties"), null), true);

            try
            {
                // Called without a version, so this update always applies and increases the
                // version.
                ApplyLocationResponse(headerInfo);
            }
            catch (Exception e)
            {
                return CreateErrorResult(e.Message);
            }

            // The result's status reflects the second response, not whether the stored location
            // changed.
            return CreateBRO(headerInfo);
        }

        /// <summary>
        /// On failure, copies the response's status code and message, with code Exception. On
        /// success, reports status 204 with code Success.
        /// </summary>
        private BackendReturnObject CreateBRO(ApiResponse errorInfo)
        {
            if (!errorInfo.IsSuccess())
            {
                return new BackendReturnObject()
                {
                    StatusCode = errorInfo.StatusCode,
                    ErrorCode = "Exception",
                    Message = errorInfo.Message
                };
            }
            return new BackendReturnObject()
            {
                StatusCode = 204,
                ErrorCode = "Success",
            };
        }

        /// <summary>
        /// 콜백 방식의 UpdateLocationProperties
        /// </summary>
        /// <param name="callback"></param>
        public void UpdateLocationProperties(Backend.BackendCallback callback)
        {
            UpdateLocationAsyncInternal(callback);
        }

        internal void UpdateLocationAsyncInternal(Backend.BackendCallback callback)
        {
            // Captured before any request is sent. If a manual or blocking update happens while
            // the requests are in flight, this response will be dropped.
            var subscribeVersion = GetLocationVersion();

            var param = RequestFactory.CreatePublicRequest(EndpointRegistry.GetMyLocationProperties, new SortedList(), null);
            Backend.GetRequestSender().SendRequestAsync<BackendReturnObject>(param, (locationBro) =>
            {
                // Same failure rule as the blocking path, but the 400 result is delivered through
                // callback.
                if (!locationBro.IsSuccess() || !locationBro.GetJson().ContainsKey("url"))
                {
                    callback(CreateErrorResult(locationBro.Message));
                    return;
                }

                string requestUrl = locationBro.GetJson()["url"].ToString();
                Backend.GetRequestSender().SendRequestWithoutBroAsync(new SignedRequest(new ApiRequest(HttpMethod2.GET, RequestOptions.None,
                        requestUrl, "Backend.NewFunctions.Utils.LoadLocalProperties"), null), true, (returnObject) =>
                        {
                            try
                            {
                                // Passes the captured version, so a stale response is discarded
                                // instead of applied.
                                ApplyLocationResponse(returnObject, subscribeVersion);
                            }
                            catch (Exception e)
                            {
                                // The return stops callback from being called a second time with
                                // CreateBRO's result.
                                callback(CreateErrorResult(e.Message));
                                return;
                            }
                            callback(CreateBRO(returnObject));

                        });

            }, true);
        }
    }
}
