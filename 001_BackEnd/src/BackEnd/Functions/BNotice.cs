/*
 * Wraps Backend.NewFunctions.Announcement for notices: a temporary notice, notice lists in plain
 * and V2 forms, and a single notice looked up by inDate. The methods only rename and forward. The
 * list overloads take no arguments, a limit, or a limit and an offset, and match the underlying
 * overloads one-to-one. Each call has a returning form and a callback form.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class BNotice : Singleton<BNotice>
    {
        /// <summary>
        /// Unlike the other synchronous wrappers, this one returns the plain string from
        /// GetTempAnnouncement rather than a BackendReturnObject.
        /// </summary>
        public string GetTempNotice()
            => Backend.NewFunctions.Announcement.GetTempAnnouncement();

        /// <summary>
        /// The method group callback.Invoke is bound when this line runs, so a null callback throws
        /// NullReferenceException at once. The lambda wrappers elsewhere in the class fail only if
        /// the callback is actually called. This overload also takes a TempNoticeCallback, not a
        /// BackendCallback.
        /// </summary>
        public void GetTempNotice(Backend.TempNoticeCallback callback)
            => Backend.NewFunctions.Announcement.GetTempAnnouncement(callback.Invoke);

        public BackendReturnObject NoticeList()
            => Backend.NewFunctions.Announcement.GetAnnouncementsList();

        public void NoticeList(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsList(callback => backendCallback(callback));

        public BackendReturnObject NoticeList(int limit)
            => Backend.NewFunctions.Announcement.GetAnnouncementsList(limit);

        public void NoticeList(int limit, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsList(limit, callback => backendCallback(callback));

        /// <summary>
        /// limit and offset pass through unchanged, and nothing here checks their range.
        /// </summary>
        public BackendReturnObject NoticeList(int limit, string offset)
            => Backend.NewFunctions.Announcement.GetAnnouncementsList(limit, offset);

        public void NoticeList(int limit, string offset, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsList(limit, offset, callback => backendCallback(callback));

        public BackendReturnObject NoticeListV2()
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2();

        public void NoticeListV2(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2(callback => backendCallback(callback));

        public BackendReturnObject NoticeListV2(int limit)
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2(limit);

        public void NoticeListV2(int limit, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2(limit, callback => backendCallback(callback));

        public BackendReturnObject NoticeListV2(int limit, string offset)
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2(limit, offset);

        public void NoticeListV2(int limit, string offset, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementsListV2(limit, offset, callback => backendCallback(callback));

        /// <summary>
        /// inDate selects the notice and is forwarded as an opaque string; NoticeOneV2 does the
        /// same against GetAnnouncementV2.
        /// </summary>
        public BackendReturnObject NoticeOne(string inDate)
            => Backend.NewFunctions.Announcement.GetAnnouncement(inDate);

        public void NoticeOne(string inDate, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncement(inDate, callback => backendCallback(callback));

        public BackendReturnObject NoticeOneV2(string inDate)
            => Backend.NewFunctions.Announcement.GetAnnouncementV2(inDate);

        public void NoticeOneV2(string inDate, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Announcement.GetAnnouncementV2(inDate, callback => backendCallback(callback));
    }
}
