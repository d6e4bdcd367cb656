/*
 * Turns queued player-table operations into the request entries of a transaction. A
 * PlayerTableTransaction holds an ordered list of PlayerTableTransactionData items, and Reset
 * empties that list. Each item describes one Put, Update, Delete or Get on a named table.
 * BuildRequest checks that item and appends one SortedList to a shared viewList. That entry is
 * keyed by the action's name and holds the table's parameters.
 */
using System.Collections;
using System.Collections.Generic;
using BackEnd;
using LitJson;
using UnityEngine;

namespace BackEnd.Game.PlayerData
{
    public class PlayerTableTransaction
    {
        /// <summary>
        /// One operation. Put needs param. Update needs param plus either inDate or where. Delete
        /// and Get select a row by inDate, or by where when inDate is empty.
        /// </summary>
        public class PlayerTableTransactionData
        {
            public TransactionAction action;
            public string table;
            public string inDate;
            public Where where;
            public Param param;
            public string ownerInDate;

            public PlayerTableTransactionData()
            {
                this.action = TransactionAction.None;
                this.table = null;
                this.inDate = null;
                this.where = null;
                this.param = null;
                this.ownerInDate = null;
            }

            /// <summary>
            /// Validates the item, then appends exactly one entry to viewList; nothing is appended
            /// when a check throws. When addParam is given, it is sent as "params" in place of
            /// this.param.
            /// </summary>
            internal void BuildRequest(ref List<SortedList> viewList, Param addParam = null)
            {
                Param useParam;
                if (addParam == null) { useParam = this.param; }
                else { useParam = addParam; }

                // Rejects an item whose action was never set. None is the default given by the
                // constructor.
                if (this.action.Equals(TransactionAction.None)) { throw new System.Exception("action is null"); }
                if (string.IsNullOrEmpty(this.table)) { throw new System.Exception("table name is null or empty"); }

                // The param checks test this.param, even when addParam will be the value sent.
                if (this.action.Equals(TransactionAction.Put))
                {
                    if (this.param == null) { throw new System.Exception("param is null"); }
                }
                else if (this.action.Equals(TransactionAction.Update))
                {
                    if (string.IsNullOrEmpty(this.inDate) && this.where == null) { throw new System.Exception("inDate and where is null"); }
                    if (this.param == null) { throw new System.Exception("param is null"); }
                }

                SortedList trJsonData = new SortedList();
                Param tableParam = new Param();
                tableParam.Add("table", this.table);
                // Every case starts from the "table" key, so a Delete on table "t" with inDate "x"
                // yields an entry keyed "Delete" holding the table "t" and inDate "x".
                switch (this.action)
                {
                    case TransactionAction.Put:
                        tableParam.Add("params", useParam);
                        trJsonData.Add(this.action.ToString(), tableParam.GetValue());
                        break;
                    case TransactionAction.Update:
                        tableParam.Add("params", useParam);
                        tableParam.Add("action", this.action.ToString());
                        // A non-empty inDate takes precedence over where. ownerInDate is sent only
                        // together with inDate, never with where.
                        if (!string.IsNullOrEmpty(this.inDate))
                        {
                            tableParam.Add("inDate", this.inDate);
                            if (!string.IsNullOrEmpty(this.ownerInDate))
                            {
                                tableParam.Add("ownerInDate", this.ownerInDate);
                            }
                        }
                        else { tableParam.Add("where", this.where.GetValue()); }

                        // Unlike the other actions, Update's value is a one-element array, and its
                        // parameters also repeat the action name under "action".
                        trJsonData.Add(this.action.ToString(), new SortedList[1] { tableParam.GetValue() });
                        break;
                    case TransactionAction.Delete:
                        if (!string.IsNullOrEmpty(this.inDate))
                        {
                            tableParam.Add("inDate", this.inDate);
                            if (!string.IsNullOrEmpty(this.ownerInDate))
                            {
                                tableParam.Add("ownerInDate", this.ownerInDate);
                            }
                        }
                        else { tableParam.Add("where", this.where.GetValue()); }

                        trJsonData.Add(this.action.ToString(), tableParam.GetValue());
                        break;
                    case TransactionAction.Get:
                        if (!string.IsNullOrEmpty(this.inDate))
                        {
                            tableParam.Add("inDate", this.inDate);
                            if (!string.IsNullOrEmpty(this.ownerInDate))
                            {
                                tableParam.Add("ownerInDate", this.ownerInDate);
                            }
                        }
                        else { tableParam.Add("where", this.where.GetValue()); }

                        trJsonData.Add(this.action.ToString(), tableParam.GetValue());
                        break;
                    // Any action value without a case here is rejected with the same message as
                    // None.
                    default:
                        throw new System.Exception("action is null");
                }

                viewList.Add(trJsonData);
            }

            /// <summary>
            /// Returns the same list instance, typed as IList, rather than a copy.
            /// </summary>
            internal static IList AsList(ref List<SortedList> viewList)
            {
                return viewList;
            }
        }


        /// <summary>
        /// Operations in the order they were added, which is the order their entries reach viewList
        /// if built in sequence.
        /// </summary>
        public List<PlayerTableTransactionData> playerDataTransactionDatas;
        protected const string ownerIndate = "owner_inDate";

        public PlayerTableTransaction()
        {
            this.playerDataTransactionDatas = new List<PlayerTableTransactionData>();
        }

        /// <summary>
        /// Clears the queued operations so the instance can be reused for a new transaction.
        /// </summary>
        public void Reset()
        {
            playerDataTransactionDatas.Clear();
        }
    }
}
