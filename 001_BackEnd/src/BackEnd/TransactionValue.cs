/*
 * Describes one operation of a table transaction: its action, the table, either an inDate
 * (optionally with an owner's inDate) or a Where condition, and a Param for writes. The static
 * Set* factories fill only the fields their action uses and leave the rest null. BuildRequest
 * validates the value and appends one SortedList, keyed by the action's name, to a list the caller
 * owns, and AsList hands that same list back as an IList.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace BackEnd
{
    public class TransactionValue
    {
        /// <summary>
        /// None by default; BuildRequest rejects None with "action is null".
        /// </summary>
        public TransactionAction action;
        public string table;
        /// <summary>
        /// When non-empty, BuildRequest addresses the row by inDate and ignores where; ownerInDate
        /// is sent only together with it.
        /// </summary>
        public string inDate;
        public Where where;
        public Param param;
        public string ownerInDate;

        public TransactionValue()
        {
            // Everything starts unset, so a bare TransactionValue fails BuildRequest until a
            // factory or the caller assigns an action and a table.
            this.action = TransactionAction.None;
            this.table = null;
            this.inDate = null;
            this.where = null;
            this.param = null;
            this.ownerInDate = null;
        }

        /// <summary>
        /// V2 get 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">inDate</param>
        /// <param name="owner_inDate">소유자의 inDate</param>
        /// <returns></returns>
        public static TransactionValue SetGetV2(string tableName, string inDate, string owner_inDate)
        {
            // Addresses a row by inDate and owner; where stays null, so BuildRequest takes its
            // inDate branch.
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Get;
            item.inDate = inDate;
            item.table = tableName;
            item.ownerInDate = owner_inDate;
            return item;
        }

        /// <summary>
        /// get 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value 입니다.
        /// </summary>
        /// <param name="tableName"> 테이블 이름 </param>
        /// <param name="where"> 조건문 </param>
        /// <returns></returns>
        public static TransactionValue SetGet(string tableName, Where where)
        {
            // where must be non-null here, because with inDate null BuildRequest reads
            // where.GetValue().
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Get;
            item.where = where;
            item.table = tableName;
            return item;
        }

        /// <summary>
        /// insert 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="param">Param</param>
        /// <returns></returns>
        public static TransactionValue SetInsert(string tableName, Param param)
        {
            // BuildRequest throws "param is null" for Put when param is missing.
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Put;
            item.param = param;
            item.table = tableName;
            return item;
        }

        /// <summary>
        /// update 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">inDate</param>
        /// <param name="owner_inDate">소유자의 inDate</param>
        /// <param name="param">Param</param>
        /// <returns></returns>
        public static TransactionValue SetUpdateV2(string tableName, string inDate, string owner_inDate, Param param)
        {
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Update;
            item.inDate = inDate;
            item.param = param;
            item.table = tableName;
            item.ownerInDate = owner_inDate;
            return item;
        }

        /// <summary>
        /// update 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="where">조건절 쿼리</param>
        /// <param name="param">Param</param>
        /// <returns></returns>
        public static TransactionValue SetUpdate(string tableName, Where where, Param param)
        {
            // inDate stays null, so this value depends on where being non-null and on param being
            // set, both checked by BuildRequest.
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Update;
            item.where = where;
            item.param = param;
            item.table = tableName;
            return item;
        }

        /// <summary>
        /// delete 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">조건절 inDate</param>
        /// <param name="owner_inDate">소유자의 inDate</param>
        /// <returns></returns>
        public static TransactionValue SetDeleteV2(string tableName, string inDate, string owner_inDate)
        {
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Delete;
            item.inDate = inDate;
            item.table = tableName;
            item.ownerInDate = owner_inDate;
            return item;
        }

        /// <summary>
        /// delete 형식의 트랜잭션을 정의한 쿼리 데이터 생성용 Value입니다.
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="where">조건절 쿼리</param>
        /// <returns></returns>
        public static TransactionValue SetDelete(string tableName, Where where)
        {
            // As with SetGet, inDate stays null, so BuildRequest reads the where condition.
            TransactionValue item = new TransactionValue();
            item.action = TransactionAction.Delete;
            item.where = where;
            item.table = tableName;
            return item;
        }

        /// <summary>
        /// Appends exactly one SortedList to ls per call. A param argument replaces the stored one
        /// in the output, but the Put and Update checks look at the stored param field, so that
        /// field must be non-null as well.
        /// </summary>
        internal void BuildRequest(ref List<SortedList> ls, Param param = null)
        {
            Param paramObj;
            if (param == null)
            {
                paramObj = this.param;
            }
            else
            {
                paramObj = param;
            }
            
            //트랜잭션으로 받은 값에 대한 체크
            if (action.Equals(TransactionAction.None))
            {
                throw new Exception("action is null");
            }
            else if (string.IsNullOrEmpty(table))
            {
                throw new Exception("table name is null or empty");
            }
            else
            {
                if (action.Equals(TransactionAction.Put))
                {
                    if (this.param == null)
                    {
                        throw new Exception("param is null");
                    }
                }
                else if (action.Equals(TransactionAction.Update))
                {
                    // Update accepts either an inDate or a Where condition and throws only when
                    // both are missing.
                    if (string.IsNullOrEmpty(inDate) && where == null)
                    {
                        throw new Exception("inDate and where is null");
                    }
                    else if (this.param == null)
                    {
                        throw new Exception("param is null");
                    }
                }
            }

            // The outer map has one key, the action name; _param collects the body, starting with
            // the table.
            SortedList list = new SortedList();
            Param _param = new Param();
            _param.Add("table", table);

            switch (action)
            {
                // The Put body is {table, params}, for example {"Put": {"params": ..., "table":
                // "Sample"}}.
                case TransactionAction.Put:
                    _param.Add("params", paramObj);
                    list.Add(action.ToString(), _param.GetValue());
                    break;
                // SetUpdateV2("Sample","A","B",p) yields {"Update":
                // [{"action":"Update","inDate":"A","ownerInDate":"B","params":p,"table":"Sample"}]}.
                case TransactionAction.Update:
                    _param.Add("params", paramObj);
                    _param.Add("action", action.ToString());
                    // inDate takes precedence over where; when inDate is set, where is not sent
                    // even if present.
                    if (!string.IsNullOrEmpty(inDate))
                    {
                        _param.Add("inDate", inDate);
                        if (!string.IsNullOrEmpty(ownerInDate)) {
                            _param.Add("ownerInDate", ownerInDate);
                        }
                    }
                    else
                    {
                        // Reached with where non-null, since validation required inDate or where
                        // for Update.
                        _param.Add("where", where.GetValue());
                    }
                    // Update alone repeats its name inside the body and wraps the body in a
                    // one-element array; Put, Delete and Get store the body directly.
                    list.Add(action.ToString(), new SortedList[] { _param.GetValue() });
                    break;
                case TransactionAction.Delete:
                    // Delete had no inDate/where check, so with an empty inDate it depends on
                    // where having been set, as SetDelete does.
                    if (!string.IsNullOrEmpty(inDate))
                    {
                        _param.Add("inDate", inDate);
                        if (!string.IsNullOrEmpty(ownerInDate)) {
                            _param.Add("ownerInDate", ownerInDate);
                        }
                    }
                    else
                    {
                        _param.Add("where", where.GetValue());
                    }
                    list.Add(action.ToString(), _param.GetValue());
                    break;
                case TransactionAction.Get:
                    // Same precedence as Update and Delete: inDate with an optional owner,
                    // otherwise the where condition.
                    if (!string.IsNullOrEmpty(inDate))
                    {
                        _param.Add("inDate", inDate);
                        if (!string.IsNullOrEmpty(ownerInDate))
                        {
                            _param.Add("ownerInDate", ownerInDate);
                        }
                    }
                    else
                    {
                        _param.Add("where", where.GetValue());
                    }
                    list.Add(action.ToString(), _param.GetValue());
                
                    break;
                // Only enum values other than the four handled here reach this; None was already
                // rejected above.
                default :
                    throw new Exception("action is null");
            }
            
            ls.Add(list);
        }

        /// <summary>
        /// Returns the same list object typed as IList, not a copy.
        /// </summary>
        internal static IList AsList(ref List<SortedList> ls)
        {
            return ls;
        }
    }
}
