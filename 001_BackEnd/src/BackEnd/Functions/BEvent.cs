/*
 * Exposes event lookups from Backend.NewFunctions.Event under shorter names, in a plain and a V2
 * form: a single event fetched by its inDate, and event lists. The list methods come in three
 * overloads (no arguments, a limit, or a limit plus an offset). Each maps one-to-one onto the
 * matching GetEventList or GetEventListV2 overload, so that call decides any handling of an
 * omitted limit or offset. Every call has a returning form and a callback form that relays the
 * result unchanged.
 */
using BackEnd.Utils;

namespace BackEnd.Functions
{
    public class BEvent : Singleton<BEvent>
    {
        /// <summary>
        /// inDate is passed through as an opaque string, and nothing here parses or checks it.
        /// </summary>
        public BackendReturnObject EventOne(string inDate)
            => Backend.NewFunctions.Event.GetEvent(inDate);

        public void EventOne(string inDate, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEvent(inDate, callback => backendCallback(callback));

        public BackendReturnObject EventOneV2(string inDate)
            => Backend.NewFunctions.Event.GetEventV2(inDate);

        public void EventOneV2(string inDate, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventV2(inDate, callback => backendCallback(callback));

        public BackendReturnObject EventList()
            => Backend.NewFunctions.Event.GetEventList();

        public void EventList(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventList(callback => backendCallback(callback));

        public BackendReturnObject EventList(int limit)
            => Backend.NewFunctions.Event.GetEventList(limit);

        public void EventList(int limit, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventList(limit, callback => backendCallback(callback));

        /// <summary>
        /// limit and offset go through untouched, so a zero or negative limit or an empty offset
        /// reaches the backend call as given.
        /// </summary>
        public BackendReturnObject EventList(int limit, string offset)
            => Backend.NewFunctions.Event.GetEventList(limit, offset);

        public void EventList(int limit, string offset, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventList(limit, offset, callback => backendCallback(callback));

        public BackendReturnObject EventListV2()
            => Backend.NewFunctions.Event.GetEventListV2();

        public void EventListV2(Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventListV2(callback => backendCallback(callback));

        public BackendReturnObject EventListV2(int limit)
            => Backend.NewFunctions.Event.GetEventListV2(limit);

        public void EventListV2(int limit, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventListV2(limit, callback => backendCallback(callback));

        /// <summary>
        /// This overload passes the arguments through the same way as the plain paging overload,
        /// but routes them to GetEventListV2 instead.
        /// </summary>
        public BackendReturnObject EventListV2(int limit, string offset)
            => Backend.NewFunctions.Event.GetEventListV2(limit, offset);

        public void EventListV2(int limit, string offset, Backend.BackendCallback backendCallback)
            => Backend.NewFunctions.Event.GetEventListV2(limit, offset, callback => backendCallback(callback));
    }
}
