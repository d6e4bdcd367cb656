using BackEnd;
using static BackEnd.Backend.NewFunctions;
using BackEnd.Utils;

namespace BackEnd.Functions
{
    /// <summary>
    /// BQuestion은 클라이언트 SDK에서 1:1 문의 서비스에 접근할 수 있는 함수들을 모아둔 클래스입니다.<br/>
    /// BQuestion에 있는 함수는 BackendAPI에 HTTP REQUEST를 보내고 BACKEND Server에서 받은 응답을 처리합니다.
    /// </summary>
    public class BQuestion : Singleton<BQuestion>
    {
        /// <summary>
        /// 유저가 상담사에게 보낸 1:1 문의 내역을 확인하려면 발급한 코드와 함께 URL에 요청해야 합니다.<br/>
        /// 이후 응답받은 URL을 사용하여 웹뷰(WKWebView)를 호출합니다.
        /// BackendReturnObject형으로 반환됩니다.
        /// </summary>
        public BackendReturnObject GetQuestionAuthorize()
        {
            // Returns a code that must accompany the inquiry-history URL request; the resulting
            // URL is then opened in a web view.
            return Inquiry.GetInquiryCodeForWebview();
        }

        /// <summary>
        /// <para>유저가 상담사에게 보낸 1:1 문의 내역을 확인하려면 발급한 코드와 함께 URL에 요청해야 합니다.<br/>
        /// 이후 응답받은 URL을 사용하여 웹뷰(WKWebView)를 호출합니다.</para>
        /// Asynchronous Request
        /// </summary>
        /// <param name="callback">BackendReturnObject형으로 반환</param>
        public void GetQuestionAuthorize(Backend.BackendCallback callback)
        {
            Inquiry.GetInquiryCodeForWebview((afterCallback) => {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// 유저의 1:1 문의 진행 시 서버에 저장된 기본 양식을 요청합니다.<br/>
        /// BackendReturnObject형으로 반환
        /// </summary>
        public BackendReturnObject GetDefaultQuestionForm()
        {
            // Fetches the server-stored template the user fills in before SendQuestion.
            return Inquiry.GetDefaultInquiryForm();
        }

        /// <summary>
        /// <para>유저의 1:1 문의 진행 시 서버에 저장된 기본 양식을 요청합니다.<br/>
        /// BackendReturnObject형으로 반환</para>
        /// Asynchronous Request
        /// </summary>
        public void GetDefaultQuestionForm(Backend.BackendCallback callback)
        {
            Inquiry.GetDefaultInquiryForm((afterCallback) => {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// 로그인 중인 유저가 상담사에게 보낸 1:1 문의 목록을 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환
        /// </summary>
        public BackendReturnObject GetQuestionList()
        {
            return Inquiry.GetMyInquiryList();
        }

        /// <summary>
        /// 로그인 중인 유저가 상담사에게 보낸 1:1 문의 목록을 firstKey 이후부터 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환
        /// </summary>
        public BackendReturnObject GetQuestionList(string firstKey)
        {
            // firstKey resumes listing after a previous page; the parameterless overload starts
            // from the beginning.
            return Inquiry.GetMyInquiryList(firstKey);
        }

        /// <summary>
        /// <para>로그인 중인 유저가 상담사에게 보낸 1:1 문의 목록을 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환</para>
        /// Asynchronous Request
        /// </summary>
        public void GetQuestionList(Backend.BackendCallback callback)
        {
            Inquiry.GetMyInquiryList((afterCallback) => {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// <para>로그인 중인 유저가 상담사에게 보낸 1:1 문의 목록을 firstKey 이후부터 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환</para>
        /// Asynchronous Request
        /// </summary>
        public void GetQuestionList(string firstKey, Backend.BackendCallback callback)
        {
            // Paging form of the async list; pass the key returned by the previous page to
            // continue.
            Inquiry.GetMyInquiryList(firstKey, (afterCallback) => {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// 로그인 중인 유저가 상담사에게 보낸 특정 1:1 문의 내역을 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환
        /// </summary>
        public BackendReturnObject GetQuestionOne(string questionIndate)
        {
            // questionIndate identifies one inquiry from the caller's own list.
            return Inquiry.GetMyInquiry(questionIndate);
        }

        /// <summary>
        /// <para>로그인 중인 유저가 상담사에게 보낸 특정 1:1 문의 내역을 불러옵니다.<br/>
        /// BackendReturnObject형으로 반환</para>
        /// Asynchronous Request
        /// </summary>
        public void GetQuestionOne(string questionIndate, Backend.BackendCallback callback)
        {
            Inquiry.GetMyInquiry(questionIndate, (afterCallback) => {
                callback(afterCallback);
            });
        }

        /// <summary>
        /// 로그인 중인 유저가 상담사에게 1:1 문의를 남길 수 있습니다.<br/>
        /// BackendReturnObject형으로 반환
        /// </summary>
        /// <param name="questionType">
		/// Backend.BSocket.QuestionType.HACK:불법 프로그램, Backend.BSocket.QuestionType.ERR:버그 및 오류, Backend.BSocket.QuestionType.ACCN:계정 문의,
		/// Backend.BSocket.QuestionType.PURC:과금, Backend.BSocket.QuestionType.ADVT:광고 제휴 및 마케팅 제안,
		/// Backend.BSocket.QuestionType.SUGG:이용 제안, Backend.BSocket.QuestionType.NORM:일반, Backend.BSocket.QuestionType.MSG:쪽지
        /// </param>
        public BackendReturnObject SendQuestion(QuestionType questionType, string title, string content)
        {
            // The cast relies on QuestionType and InquiryType sharing underlying values;
            // reordering either enum would file inquiries under the wrong category.
            return Inquiry.SendInquiry((InquiryType)questionType, title, content);
        }

		/// <summary>
		/// <para>로그인 중인 유저가 상담사에게 1:1 문의를 남길 수 있습니다.<br/>
		/// BackendReturnObject형으로 반환</para>
		/// <para>Asynchronous Request</para>
		/// </summary>
		/// <param name="questionType">
		/// Backend.BSocket.QuestionType.HACK:불법 프로그램, Backend.BSocket.QuestionType.ERR:버그 및 오류, Backend.BSocket.QuestionType.ACCN:계정 문의,
		/// Backend.BSocket.QuestionType.PURC:과금, Backend.BSocket.QuestionType.ADVT:광고 제휴 및 마케팅 제안,
		/// Backend.BSocket.QuestionType.SUGG:이용 제안, Backend.BSocket.QuestionType.NORM:일반, Backend.BSocket.QuestionType.MSG:쪽지
		/// </param>
		public void SendQuestion(QuestionType questionType, string title, string content, Backend.BackendCallback callback)
		{
            // Same enum cast as the blocking form, so the two enums must stay aligned for this
            // path too.
            Inquiry.SendInquiry((InquiryType)questionType, title, content, (afterCallback) => {
                callback(afterCallback);
            });
		}
	}
}
