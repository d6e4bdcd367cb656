/*
 * Looks up user info either by nickname or by gamer inDate. Each lookup has a blocking overload
 * and a callback overload that share one private request builder. Each builder rejects null or
 * empty input with a locally built failure result instead of formatting a URL. Otherwise it
 * formats a URL template and hands it to the X0XBf4tXdrtZ1AHsHHJ singleton. The blocking overloads
 * wait on the task's Result. The callback overloads await it and pass the result to
 * Backend.kYI2Sxfmi.
 */
using BackEnd.Util;
using BhjFLWGFk5Rb4E5MIAp;
using System;
using System.Threading.Tasks;

using BackEnd;
using LitJson;
using phxL46t4xiCepoa5Gmo;
using BPuxAIdpLiE8hptMt5l;
using W2Tp5ctIX6kcbEQbcus;

namespace BackEnd.Social
{
    public class BSocial : Singleton<BSocial>
	{
		private Task<BackendReturnObject> RequestUserInfoByNickName(string nickName)
		{
			// Empty input never reaches string.Format. The caller still gets a task, carrying 400,
			// "ValidationException" and a message naming the parameter, built with the same
			// template and key as a real request.
			if (string.IsNullOrEmpty(nickName))
			{
				BackendReturnObject backendReturnObject = new BackendReturnObject();
				backendReturnObject.KkO7NqFO1a(400);
				backendReturnObject.BS67VZWwSv("ValidationException");
				backendReturnObject.uQD7q75fZ0("nickName is null or empty");
				return Singleton<X0XBf4tXdrtZ1AHsHHJ>.GetInstance.Bi2thfyhbk(mLQoiCdvgcMGH6pFeV6.rkidqdG22p, dixyZlG8niAOqk07vdk.O0P3cujjh8, backendReturnObject);
			}
			// Two strings come from one template. One uses the nickname passed through ekVt2hOvwN
			// and the other uses the raw nickname, and I47tCO1sor receives both.
			string f = string.Format(mLQoiCdvgcMGH6pFeV6.rkidqdG22p, xybkyCtsmweFFgKlLNl.ekVt2hOvwN(nickName));
			string url = string.Format(mLQoiCdvgcMGH6pFeV6.rkidqdG22p, nickName);
			return Singleton<X0XBf4tXdrtZ1AHsHHJ>.GetInstance.I47tCO1sor(f, url, dixyZlG8niAOqk07vdk.O0P3cujjh8);
		}
		public BackendReturnObject GetUserInfoByNickName(string nickName)
		{
			// Blocks the calling thread until the request task finishes.
			return this.RequestUserInfoByNickName(nickName).Result;
		}
		public async void GetUserInfoByNickName(string nickName, Backend.BackendCallback callback)
		{
			// ConfigureAwait(false) means the callback hand-off may run on whichever thread
			// completed the task, not the caller's context.
			BackendReturnObject bro = await this.RequestUserInfoByNickName(nickName).ConfigureAwait(false);
			Backend.kYI2Sxfmi(callback, bro);
		}
		private Task<BackendReturnObject> RequestUserInfoByInDate(string gamerInDate)
		{
			if (string.IsNullOrEmpty(gamerInDate))
			{
				BackendReturnObject backendReturnObject = new BackendReturnObject();
				backendReturnObject.KkO7NqFO1a(400);
				backendReturnObject.BS67VZWwSv("ValidationException");
				backendReturnObject.uQD7q75fZ0("gamerInDate is null or empty");
				return Singleton<X0XBf4tXdrtZ1AHsHHJ>.GetInstance.Bi2thfyhbk(mLQoiCdvgcMGH6pFeV6.OuBdTQVO8T, dixyZlG8niAOqk07vdk.iWx3oFIiRw, backendReturnObject);
			}
			// Unlike the nickname lookup, only the raw inDate is formatted and the request goes
			// through GET.
			string url = string.Format(mLQoiCdvgcMGH6pFeV6.OuBdTQVO8T, gamerInDate);
			return Singleton<X0XBf4tXdrtZ1AHsHHJ>.GetInstance.GET(url, dixyZlG8niAOqk07vdk.iWx3oFIiRw);
		}
		public BackendReturnObject GetUserInfoByInDate(string gamerInDate)
		{
			return this.RequestUserInfoByInDate(gamerInDate).Result;
		}
		public async void GetUserInfoByInDate(string gamerInDate, Backend.BackendCallback callback)
		{
			BackendReturnObject bro = await this.RequestUserInfoByInDate(gamerInDate).ConfigureAwait(false);
			Backend.kYI2Sxfmi(callback, bro);
		}
	}
}
