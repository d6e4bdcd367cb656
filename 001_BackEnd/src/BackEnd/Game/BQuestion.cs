/*
 * Handles the current user's support inquiries. It reads the authorization info and the default
 * form, lists and reads the user's inquiries, posts a new one, and sends an image upload request.
 * User-scoped paths are built by formatting Backend.UserInDate into path templates, so the value
 * it holds when the request is built decides whose inquiries are addressed. Each action has a
 * private Task builder shared by two overloads. The blocking overload waits on Task.Result. The
 * callback overload awaits with ConfigureAwait(false) and passes the result to Backend.SendQueue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using BackEnd.Util;

namespace BackEnd.Game
{
	public class BQuestion : Singleton<BQuestion>
    {
        /// <summary>
        /// 사관학교 서버에 등록된 게임 인증키, 발급 버전, 발급 플랫폼을 반환합니다.
        /// </summary>
        public BackendReturnObject GetQuestionAuthorize()
        {
            // Blocks the calling thread until the request Task completes; the callback overload
            // below does not block.
            return BackendQuestionAuthorizeRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendQuestionAuthorizeRequestAsync()
        {
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_D8D306B9, ApiType.GetQuestionAuthorize);
        }

        public async void GetQuestionAuthorize(Backend.BackendCallback callback)
        {
            // Because of ConfigureAwait(false), the continuation may run on a thread-pool thread.
            // The result and callback then go to Backend.SendQueue together.
            BackendReturnObject bro = await BackendQuestionAuthorizeRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 버그 신고 입력 폼을 조회합니다.
        /// </summary>
        public BackendReturnObject GetDefaultQuestionForm()
        {
            return BackendDefaultQuestionFormRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendDefaultQuestionFormRequestAsync()
        {
            // This path is a fixed constant, unlike the list, single-inquiry, send and upload
            // paths, which are formatted with UserInDate.
            return BackendConnecter.GetInstance.GET(ServerInfo.PATH_2989006E, ApiType.GetDefaultQuestionForm);
        }

        public async void GetDefaultQuestionForm(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendDefaultQuestionFormRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 버그 신고 목록을 조회합니다.
        /// </summary>
        public BackendReturnObject GetQuestionList()
        {
            // null asks for the list without a firstKey, the same as passing an empty string.
            return BackendQuestionListRequestAsync(null).Result;
        }

        /// <summary>
        /// 버그 신고 목록을 조회합니다.
        /// </summary>
        /// <param name="firstKey">M/outputs/admin에 response로 반환하며 다음검색 시 이용하는 값</param>
        public BackendReturnObject GetQuestionList(string firstKey)
        {
            return BackendQuestionListRequestAsync(firstKey).Result;
        }

        private Task<BackendReturnObject> BackendQuestionListRequestAsync(string firstKey)
        {
            // UserInDate fills the template. firstKey is appended only when non-empty, so "k1"
            // adds "?firstKey=k1", while null or "" requests the list without it.
            string url = string.Format(ServerInfo.PATH_2AB6E00A, Backend.UserInDate);
            if (string.IsNullOrEmpty(firstKey) == false)
            {
                url += "?firstKey=" + firstKey;
            }
            return BackendConnecter.GetInstance.GET(url, ApiType.GetQuestionList);
        }

        public async void GetQuestionList(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendQuestionListRequestAsync(null).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        public async void GetQuestionList(string firstKey, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendQuestionListRequestAsync(firstKey).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 게임 인덱스로 등록한 버그 신고 글의 상세 정보 (댓글 정보 포함) 를 반환합니다.
        /// </summary>
        /// <param name="questionIndate">게임에서 생성한 버그 신고 고유 아이디(inDate)</param>
        public BackendReturnObject GetQuestionOne(string questionIndate)
        {
            return BackendQuestionOneRequestAsync(questionIndate).Result;
        }

        private Task<BackendReturnObject> BackendQuestionOneRequestAsync(string questionIndate)
        {
            // UserInDate is format argument 0 and questionIndate is argument 1.
            return BackendConnecter.GetInstance.GET(string.Format(ServerInfo.PATH_E5E40637, Backend.UserInDate,questionIndate), ApiType.GetQuestionOne);
        }

        public async void GetQuestionOne(string questionIndate, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendQuestionOneRequestAsync(questionIndate).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 문의를 등록합니다.
        /// </summary>
        /// <param name="questionType">문의 커테고리</param>
        /// <param name="title">버그 신고 제목</param>
        /// <param name="content">버그 신고 내용</param>
        public BackendReturnObject SendQuestion(QuestionType questionType, string title, string content)
        {
            return BackendSendQuestionRequestAsync(questionType, title, content).Result;
        }

        private Task<BackendReturnObject> BackendSendQuestionRequestAsync(QuestionType questionType, string title, string content)
        {
            // Each QuestionType is mapped to a Korean category label that is sent as "type". A
            // value matching no case leaves convertType empty, and the request is still sent with
            // an empty type.
            string convertType = string.Empty;
            switch (questionType)
            {
                case QuestionType.Account:
                    {
                        convertType = "계정";
                        break;
                    }
                case QuestionType.Payment:
                    {
                        convertType = "결제";
                        break;
                    }
                case QuestionType.Restore:
                    {
                        convertType = "복구";
                        break;
                    }
                case QuestionType.GameQuestion:
                    {
                        convertType = "게임문의";
                        break;
                    }
                case QuestionType.Report:
                    {
                        convertType = "신고";
                        break;
                    }
                case QuestionType.SetupOrExecute:
                    {
                        convertType = "설치/실행";
                        break;
                    }
                case QuestionType.Bug:
                    {
                        convertType = "버그";
                        break;
                    }
                case QuestionType.Event:
                    {
                        convertType = "이벤트";
                        break;
                    }
                case QuestionType.Suggestions:
                    {
                        convertType = "건의사항";
                        break;
                    }
                case QuestionType.Etc:
                    {
                        convertType = "기타";
                        break;
                    }
            }

            // The body holds exactly three keys, and title and content pass through unchanged.
            Param param = new Param();
            param.Add("type", convertType);
            param.Add("title", title);
            param.Add("content", content);

            // Posted to the template formatted with UserInDate, the same user scoping used by the
            // list and single-inquiry reads.
            return BackendConnecter.GetInstance.POST<System.Collections.SortedList>(string.Format(ServerInfo.PATH_46958A9E, Backend.UserInDate), ApiType.SendQuestion, param.GetValue());
        }

        public async void SendQuestion(QuestionType questionType, string title, string content, Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendSendQuestionRequestAsync(questionType, title, content).ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// 유저 이미지를 업로드합니다. 업로드 후 다운로드가 가능합니다.
        /// </summary>
        public BackendReturnObject UploadQuestionImage()
        {
            return BackendUploadQuestionImageRequestAsync().Result;
        }

        private Task<BackendReturnObject> BackendUploadQuestionImageRequestAsync()
        {
            // This POST overload is given only the path and ApiType; no Param body is built here.
            return BackendConnecter.GetInstance.POST(string.Format(ServerInfo.PATH_B8FBCB6B, Backend.UserInDate), ApiType.UploadQuestionImage);
        }

        public async void UploadQuestionImage(Backend.BackendCallback callback)
        {
            BackendReturnObject bro = await BackendUploadQuestionImageRequestAsync().ConfigureAwait(false);
            Backend.SendQueue(callback, bro);
        }

        /// <summary>
        /// Public parameterless constructor; the class declares no fields of its own.
        /// </summary>
        public BQuestion() { }
    }
}
