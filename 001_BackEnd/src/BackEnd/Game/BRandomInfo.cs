using BackEnd.Util;
using BackendApi;
using BackendHttp;
using BackendUrl;
using System;
using System.Threading.Tasks;

namespace BackEnd.Game
{
    /// <summary>
    /// Per-user typed numeric values ("random data"). Values are stored, deleted, and searched
    /// around a pivot. Each call has blocking and callback forms.
    /// </summary>
    public class BRandomInfo : Singleton<BRandomInfo>
    {
        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 유형 리스트를 반환한다.
        /// </summary>
        /// <returns>rows에 데이터 유형 리스트가 담겨있습니다.</returns>
        public BackendReturnObject GetRandomDataTableList()
        {
            // Blocks until the table list request completes.
            return GetRandomDataTableListAsync().Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 유형 리스트를 반환한다.
        /// </summary>
        /// <param name="callback">콜백으로 rows에 데이터 유형 리스트가 담겨있습니다.</param>
        public async void GetRandomDataTableList(Backend.BackendCallback callback)
        {
            // The continuation may run on a thread-pool thread. The callback goes through
            // Backend.CallBackRunning.
            BackendReturnObject bro = await GetRandomDataTableListAsync().ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        private Task<BackendReturnObject> GetRandomDataTableListAsync()
        {
            return Singleton<HttpRequester>.GetInstance.GET(URLOAuth.URL_OAUTH_RANDOM, ApiName.GetRandomDataTableList);
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 INT 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (int)</param>
        /// <returns>성공 여부</returns>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, int value)
        {
            // int, long, float and double overloads all share SetRandomDataAsync. Only the value's
            // type differs.
            return SetRandomDataAsync(randomType, uuid, value).Result;
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 INT 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (int)</param>
        /// <param name="callback">콜백으로 성공 여부</param>
        public async void SetRandomData(RandomType randomType, string uuid, int value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SetRandomDataAsync(randomType, uuid, value).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }


        /// <summary>
        /// 뒤끝에 임의의 데이터를 LONG 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (long)</param>
        /// <returns>성공 여부</returns>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, long value)
        {
            return SetRandomDataAsync(randomType, uuid, value).Result;
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 LONG 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (long)</param>
        /// <param name="callback">콜백으로 성공 여부</param>
        public async void SetRandomData(RandomType randomType, string uuid, long value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SetRandomDataAsync(randomType, uuid, value).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 FLOAT 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (float)</param>
        /// <returns>성공 여부</returns>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, float value)
        {
            return SetRandomDataAsync(randomType, uuid, value).Result;
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 FLOAT 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (float)</param>
        /// <param name="callback">콜백으로 성공 여부</param>
        public async void SetRandomData(RandomType randomType, string uuid, float value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SetRandomDataAsync(randomType, uuid, value).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 DOUBLE 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (double)</param>
        /// <returns>성공 여부</returns>
        public BackendReturnObject SetRandomData(RandomType randomType, string uuid, double value)
        {
            return SetRandomDataAsync(randomType, uuid, value).Result;
        }

        /// <summary>
        /// 뒤끝에 임의의 데이터를 DOUBLE 값 형태로 저장한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">저장하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="value">저장하려는 임의의 값 (double)</param>
        /// <param name="callback">콜백으로 성공 여부</param>
        public async void SetRandomData(RandomType randomType, string uuid, double value, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await SetRandomDataAsync(randomType, uuid, value).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// Generic so one body serves every numeric overload. The value is added to the Param as
        /// its own type.
        /// </summary>
        private Task<BackendReturnObject> SetRandomDataAsync<T>(RandomType randomType, string uuid, T value)
        {
            // A null or empty uuid is rejected before any network call. ErrorResponse returns a
            // task carrying this 400 ValidationException.
            if (string.IsNullOrEmpty(uuid))
            {
                BackendReturnObject bro = new BackendReturnObject();

                bro.SetStatusCode(400);
                bro.SetErrorCode("ValidationException");
                bro.SetMessage("uuid is null or empty");

                return Singleton<HttpRequester>.GetInstance.ErrorResponse(URLOAuth.URL_OAUTH_RANDOM_SET_UPDATE, ApiName.SetRandomData, bro);
            }

            Param param = new Param();

            // The server receives the enum member name in lower case, so renaming an enum member
            // changes the value sent.
            param.Add("type", randomType.ToString().ToLower());
            param.Add("value", value);
            // uuid is formatted into the URL; the type and value travel in the body.
            string Url = string.Format(URLOAuth.URL_OAUTH_RANDOM_SET_UPDATE, uuid);


            return Singleton<HttpRequester>.GetInstance.POST(Url, ApiName.SetRandomData, param.GetValue());
        }

        /// <summary>
        /// 뒤끝에 저장된 유저의 임의의 데이터를 데이터 유형 단위로 삭제한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">삭제하려는 유저의 uuid</param>
        /// <returns>성공 여부</returns>
        public BackendReturnObject DeleteRandomData(RandomType randomType, string uuid)
        {
            return DeleteRandomDataAsync(randomType, uuid).Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 유저의 임의의 데이터를 데이터 유형 단위로 삭제한다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">삭제하려는 유저의 uuid</param>
        /// <param name="callback">콜백으로 성공 여부</param>
        public async void DeleteRandomData(RandomType randomType, string uuid, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await DeleteRandomDataAsync(randomType, uuid).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// Same uuid check as set. The error is reported against the delete URL template.
        /// </summary>
        private Task<BackendReturnObject> DeleteRandomDataAsync(RandomType randomType, string uuid)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                BackendReturnObject bro = new BackendReturnObject();

                bro.SetStatusCode(400);
                bro.SetErrorCode("ValidationException");
                bro.SetMessage("uuid is null or empty");
                return Singleton<HttpRequester>.GetInstance.ErrorResponse(URLOAuth.URL_OAUTH_RANDOM_SET_DELETE, ApiName.DeleteRandomData, bro);
            }

            // Argument order matters: uuid first, then the lower-case type name.
            string Url = string.Format(URLOAuth.URL_OAUTH_RANDOM_SET_DELETE, uuid, randomType.ToString().ToLower());

            return Singleton<HttpRequester>.GetInstance.DELETE(Url, ApiName.DeleteRandomData);
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 INT</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <returns>rows에 유저 데이터가 담겨있습니다.</returns>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, int pivot, int gap, int count)
        {
            // int pivot is passed through unchanged. Only gap and count are clamped.
            return GetRandomDataAsync(randomType, uuid, pivot, gap, count).Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 INT</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <param name="callback">콜백으로 rows에 유저 데이터가 담겨있습니다.</param>
        public async void GetRandomData(RandomType randomType, string uuid, int pivot, int gap, int count, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetRandomDataAsync(randomType, uuid, pivot, gap, count).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 LONG</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <returns>rows에 유저 데이터가 담겨있습니다.</returns>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, long pivot, int gap, int count)
        {
            // long pivot is passed through unchanged.
            return GetRandomDataAsync(randomType, uuid, pivot, gap, count).Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 LONG</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <param name="callback"> 콜백으로 rows에 유저 데이터가 담겨있습니다.</param>
        public async void GetRandomData(RandomType randomType, string uuid, long pivot, int gap, int count, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await GetRandomDataAsync(randomType, uuid, pivot, gap, count).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 FLOAT (±1E+16 범위를 벗어날 경우 범위의 제한선으로 보정됩니다.)</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <returns>rows에 유저 데이터가 담겨있습니다.</returns>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, float pivot, int gap, int count)
        {
            // Clamps float pivot to ±1E+16, so 3E+16 becomes 1E+16 and -5E+20 becomes -1E+16. NaN
            // fails both comparisons and passes unchanged.
            float limit = 1E+16f;
            if (pivot > limit)
            {
                pivot = limit;
            }
            else if (pivot < -limit)
            {
                pivot = -limit;
            }

            return GetRandomDataAsync(randomType, uuid, pivot, gap, count).Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 FLOAT (±1E+16 범위를 벗어날 경우 범위의 제한선으로 보정됩니다.)</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <param name="callback"> 콜백으로 rows에 유저 데이터가 담겨있습니다.</param>
        public async void GetRandomData(RandomType randomType, string uuid, float pivot, int gap, int count, Backend.BackendCallback callback)
        {
            // Same float clamp as the blocking form, applied before the request starts.
            float limit = 1E+16f;
            if (pivot > limit)
            {
                pivot = limit;
            }
            else if (pivot < -limit)
            {
                pivot = -limit;
            }

            BackendReturnObject bro = await GetRandomDataAsync(randomType, uuid, pivot, gap, count).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 DOUBLE (±1E+16 범위를 벗어날 경우 범위의 제한선으로 보정됩니다.)</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <returns>rows에 유저 데이터가 담겨있습니다.</returns>
        public BackendReturnObject GetRandomData(RandomType randomType, string uuid, double pivot, int gap, int count)
        {
            // Double clamp to ±1E+16, for example 2.5E+17 → 1E+16. Infinity is clamped too; NaN
            // passes unchanged.
            double limit = 1E+16;
            if (pivot > limit)
            {
                pivot = limit;
            }
            else if (pivot < -limit)
            {
                pivot = -limit;
            }

            return GetRandomDataAsync(randomType, uuid, pivot, gap, count).Result;
        }

        /// <summary>
        /// 뒤끝에 저장된 임의의 데이터 중 pivot 값과 gap 범위에 해당하는 유저 데이터를 가져온다.
        /// </summary>
        /// <param name="randomType">데이터 유형</param>
        /// <param name="uuid">검색하려는 데이터 주인(유저) 의 uuid</param>
        /// <param name="pivot">검색 시 기준 값 DOUBLE (±1E+16 범위를 벗어날 경우 범위의 제한선으로 보정됩니다.)</param>
        /// <param name="gap">검색 시 차이 값 (0 이상 10 이하로 보정됩니다.)</param>
        /// <param name="count">가져오려는 유저의 숫자 (1 이상 10 이하로 보정됩니다.)</param>
        /// <param name="callback"> 콜백으로 rows에 유저 데이터가 담겨있습니다.</param>
        public async void GetRandomData(RandomType randomType, string uuid, double pivot, int gap, int count, Backend.BackendCallback callback)
        {
            // Same double clamp, applied before the request.
            double limit = 1E+16;
            if (pivot > limit)
            {
                pivot = limit;
            }
            else if (pivot < -limit)
            {
                pivot = -limit;
            }

            BackendReturnObject bro = await GetRandomDataAsync(randomType, uuid, pivot, gap, count).ConfigureAwait(false);

            Backend.CallBackRunning(callback, bro);
        }

        /// <summary>
        /// Shared search body. It validates uuid, clamps gap and count, then builds the URL.
        /// </summary>
        private Task<BackendReturnObject> GetRandomDataAsync<T>(RandomType randomType, string uuid, T pivot, int gap, int count)
        {
            if (string.IsNullOrEmpty(uuid))
            {
                BackendReturnObject bro = new BackendReturnObject();

                bro.SetStatusCode(400);
                bro.SetErrorCode("ValidationException");
                bro.SetMessage("uuid is null or empty");
                return Singleton<HttpRequester>.GetInstance.ErrorResponse(URLOAuth.URL_OAUTH_RANDOM_GET, ApiName.GetRandomData, bro);
            }

            // count is clamped to 1..10: 0 → 1, 25 → 10, 7 stays 7.
            if (count > 10)
                count = 10;
            else if (count < 1)
                count = 1;

            // gap is clamped to 0..10: -5 → 0, 30 → 10.
            if (gap > 10)
                gap = 10;
            else if (gap < 0)
                gap = 0;

            // Placeholder order is uuid, pivot, gap, count, type. Reordering the template or these
            // arguments changes the query.
            string Url = string.Format(System.Globalization.CultureInfo.InvariantCulture, URLOAuth.URL_OAUTH_RANDOM_GET, uuid, pivot, gap, count, randomType.ToString().ToLower());

            return Singleton<HttpRequester>.GetInstance.GET(Url, ApiName.GetRandomData);
        }
    }
}
