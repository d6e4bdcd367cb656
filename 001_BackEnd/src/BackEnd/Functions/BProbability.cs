using System;
using System.ComponentModel;
using BackEnd;
using static BackEnd.Backend.NewFunctions;
using BackEnd.Utils;

namespace BackEnd.Functions
{
    /// <summary>
    /// <para>Backend의 확률 테이블 서비스를 처리하는 클래스</para>
    /// </summary>
    public class BProbability : Singleton<BProbability>
	{
        /// <summary>
        /// <para>해당 확률 파일의 내용을 요청합니다.</para>
        /// <para>이 함수는 비동기로 동작할 수 없습니다.</para>
        /// </summary>
        /// <param name="fileId">요청할 확률 파일의 fileId</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
		public BackendReturnObject GetProbabilityContents(string fileId)
		{
            // Obsolete with error=true: callers cannot compile against this, and pickups should go
            // through GetProbability instead.
            return ProbabilityTable.GetProbabilityContent(fileId);
		}

        /// <summary>
        /// <para>해당 확률 파일의 내용을 요청합니다. (비동기 처리)</para>
        /// </summary>
        /// <param name="fileId">요청할 확률 파일의 fileId</param>
        /// <param name="callback">비동기 콜백</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
		public void GetProbabilityContents(string fileId, Backend.BackendCallback callback)
		{
            ProbabilityTable.GetProbabilityContent(fileId, (afterCallback) => {
                callback(afterCallback);
            });
        }
        /// <summary>
        /// <para>프로젝트 엑셀로 만든 모든 확률 테이블 파일의 목록을 요청합니다.</para>
        /// <para>이 함수는 비동기로 동작할 수 없습니다.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
        public BackendReturnObject GetProbabilityCardList()
        {
            // Reaches the older table-list call; V2 below uses the current one, and both are
            // blocked for callers by the Obsolete error flag.
            return ProbabilityTable.GetProbabilityTableList_OLD();
        }

        /// <summary>
        /// <para>프로젝트 엑셀로 만든 모든 확률 테이블 파일의 목록을 요청합니다.(비동기 처리)</para>
        /// </summary>
        /// <param name="callback">비동기 콜백</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
        public void GetProbabilityCardList(Backend.BackendCallback callback)
        {
            ProbabilityTable.GetProbabilityTableList_OLD((afterCallback) => {
                callback(afterCallback);
            });
        }
        
        /// <summary>
        /// <para>프로젝트 엑셀로 만든 모든 확률 테이블 파일의 목록을 요청합니다.</para>
        /// <para>이 함수는 비동기로 동작할 수 없습니다.</para>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
        public BackendReturnObject GetProbabilityCardListV2()
        {
            // Same list request as GetProbabilityCardList but against the newer table-list call.
            return ProbabilityTable.GetProbabilityTableList();
        }

        /// <summary>
        /// <para>프로젝트 엑셀로 만든 모든 확률 테이블 파일의 목록을 요청합니다.(비동기 처리)</para>
        /// </summary>
        /// <param name="callback">비동기 콜백</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Obsolete("This method is deprecated. Please refer to the Probability service documentation: https://docs.example/sdk-docs/backend/base/probability/probability-table/", true)]
        public void GetProbabilityCardListV2(Backend.BackendCallback callback)
        {
            ProbabilityTable.GetProbabilityTableList((afterCallback) => {
                callback(afterCallback);
            });
        }
        
        /// <summary>
        /// <para>이 함수는 비동기로 동작할 수 없습니다.</para>
        /// </summary>
        public BackendReturnObject GetProbability(string CardFileId)
        {
            // Draws one item server-side from the table named by CardFileId; the outcome is
            // decided by the server, not computed on the client.
            return ProbabilityTable.GetProbabilityPickup(CardFileId); 
        }

        /// <summary>
        /// <para>(비동기 처리)</para>
        /// </summary>
        public void GetProbability(string CardFileId, Backend.BackendCallback callback)
        {
            ProbabilityTable.GetProbabilityPickup(CardFileId, (afterCallback) =>
            {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// <para>이 함수는 비동기로 동작할 수 없습니다.</para>
        /// </summary>
        public BackendReturnObject GetProbabilitys(string CardFileID, int count)
        {
            // Draws count items in one request, e.g. count 10 returns ten results instead of ten
            // separate round trips; valid ranges for count are enforced server-side.
            return ProbabilityTable.GetProbabilitiesPickup(CardFileID, count);
        }

        /// <summary>
        /// <para>(비동기 처리)</para>
        /// </summary>
        public void GetProbabilitys(string CardFileID, int count, Backend.BackendCallback callback)
        {
            // Async counterpart of the multi-draw; the callback gets the whole batch result at
            // once.
            ProbabilityTable.GetProbabilitiesPickup(CardFileID, count, (afterCallback) =>
            {
                callback(afterCallback);
            });
        }
    }
}
