/*
 * Forwards every player-table operation (delete, read, insert, table listing, transactional read
 * and write, plain and calculation-based update) to the matching method on
 * Backend.NewFunctions.PlayerTable. Each operation comes in two forms: a blocking one that returns
 * the forwarded BackendReturnObject, and one that hands the forwarded result to the caller's
 * Backend.BackendCallback. The class declares no fields, so calls share no state here and need no
 * set order; paging, sorting and validation are left to PlayerTable. The adaptations on the way
 * are renamed targets, string paging keys wrapped in FirstKey, an empty Param supplied by the
 * parameterless inserts, and the table-list result handed to a plain callback.
 */
using BackEnd.Utils;
using LitJson;
using BackEnd.Functions;
using UnityEngine;

namespace BackEnd.Functions
{
	/// <summary>
	/// Inherits from Singleton&lt;BPlayerData&gt; and holds nothing of its own. Every method is a
	/// single forwarding call, so its results, errors and timing come from PlayerTable alone.
	/// </summary>
	public class BPlayerData : Singleton<BPlayerData>
	{
		/// <summary>
		/// tableName, inDate and owner_inDate pass through unchanged. The returned object is
		/// exactly what PlayerTable produced, and nothing here inspects it for success.
		/// </summary>
		public BackendReturnObject DeleteOtherData(string tableName, string inDate, string owner_inDate)
		{
			return Backend.NewFunctions.PlayerTable.DeleteOtherData(tableName, inDate, owner_inDate);
		}

		/// <summary>
		/// Callback twin of the blocking DeleteOtherData, with the same arguments plus the
		/// callback.
		/// </summary>
		public void DeleteOtherData(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
		{
			// The anonymous delegate adds no work, so the caller receives the same
			// BackendReturnObject instance, at whatever moment PlayerTable invokes the delegate.
			// The same wrapper shape recurs in every callback overload below.
			Backend.NewFunctions.PlayerTable.DeleteOtherData(tableName, inDate, owner_inDate, delegate(BackendReturnObject afterCallback)
			{
				// callback is not null-checked. A null callback is accepted when the method is
				// called but throws NullReferenceException here, at the point the delegate is run.
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Deletes a row of the caller's own by inDate. Unlike DeleteOtherData, no owner_inDate is
		/// passed.
		/// </summary>
		public BackendReturnObject DeleteMyData(string tableName, string inDate)
		{
			return Backend.NewFunctions.PlayerTable.DeleteMyData(tableName, inDate);
		}

		public void DeleteMyData(string tableName, string inDate, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.DeleteMyData(tableName, inDate, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Only tableName is supplied, so which row counts as latest is decided by
		/// PlayerTable.DeleteMyLatestData, not by any key from the caller.
		/// </summary>
		public BackendReturnObject DeleteMyLatestData(string tableName)
		{
			return Backend.NewFunctions.PlayerTable.DeleteMyLatestData(tableName);
		}

		/// <summary>
		/// Callback form of DeleteMyLatestData; the result reaches callback unchanged.
		/// </summary>
		public void DeleteMyLatestData(string tableName, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.DeleteMyLatestData(tableName, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// The blocking GetAllData overloads form a matrix over optional select, limit, firstKey
		/// and tableSortOrder. Each forwards to the PlayerTable overload of the same shape, so any
		/// option left out takes whatever default PlayerTable applies. Passing a bare null as the
		/// second argument is ambiguous at compile time, because null converts to both string[] and
		/// the callback delegate type.
		/// </summary>
		public BackendReturnObject GetAllData(string tableName)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName);
		}

		public BackendReturnObject GetAllData(string tableName, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit);
		}

		/// <summary>
		/// firstKey arrives as a string and is wrapped in a new FirstKey on every call, so callers
		/// never build FirstKey themselves. A null or empty string is handed to the FirstKey
		/// constructor unchanged.
		/// </summary>
		public BackendReturnObject GetAllData(string tableName, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, new FirstKey(firstKey));
		}

		/// <summary>
		/// Sorts without a paging key; combine with the next overload to page in a chosen order.
		/// </summary>
		public BackendReturnObject GetAllData(string tableName, int limit, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, tableSortOrder);
		}

		public BackendReturnObject GetAllData(string tableName, int limit, string firstKey, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, new FirstKey(firstKey), tableSortOrder);
		}

		/// <summary>
		/// select is passed as the same array reference with no copy or check, so an empty or null
		/// array reaches PlayerTable as given.
		/// </summary>
		public BackendReturnObject GetAllData(string tableName, string[] select)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, select);
		}

		public BackendReturnObject GetAllData(string tableName, string[] select, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit);
		}

		public BackendReturnObject GetAllData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, tableSortOrder);
		}

		public BackendReturnObject GetAllData(string tableName, string[] select, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, new FirstKey(firstKey));
		}

		public BackendReturnObject GetAllData(string tableName, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, new FirstKey(firstKey), tableSortOrder);
		}

		/// <summary>
		/// Each blocking GetAllData overload above has a twin here with the callback appended.
		/// There are ten of each, and they take the same argument order, so switching a call
		/// between forms only means adding or dropping the callback.
		/// </summary>
		public void GetAllData(string tableName, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// As in the blocking form, firstKey is wrapped in a fresh FirstKey before forwarding.
		/// </summary>
		public void GetAllData(string tableName, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, limit, new FirstKey(firstKey), tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, string[] select, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, string[] select, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetAllData(string tableName, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// The fullest variant: every option is set, and the callback receives the single forwarded
		/// result.
		/// </summary>
		public void GetAllData(string tableName, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetAllData(tableName, select, limit, new FirstKey(firstKey), tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Reads one of the caller's rows, identified by inDate. The call GetMyData(tableName,
		/// null) does not compile, because null fits inDate, select and the callback overloads
		/// alike.
		/// </summary>
		public BackendReturnObject GetMyData(string tableName, string inDate)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, inDate);
		}

		/// <summary>
		/// Same single-row read, with select restricting the returned columns to those PlayerTable
		/// is asked for.
		/// </summary>
		public BackendReturnObject GetMyData(string tableName, string inDate, string[] select)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, inDate, select);
		}

		public void GetMyData(string tableName, string inDate, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, inDate, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, string inDate, string[] select, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, inDate, select, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// The list forms of GetMyData take either firstKey or tableSortOrder, never both together,
		/// unlike GetAllData and GetOtherData. A string second argument selects the single-row
		/// overload above; a string[] or int selects these list forms.
		/// </summary>
		public BackendReturnObject GetMyData(string tableName)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName);
		}

		public BackendReturnObject GetMyData(string tableName, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit);
		}

		public BackendReturnObject GetMyData(string tableName, int limit, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit, tableSortOrder);
		}

		/// <summary>
		/// firstKey is wrapped in a new FirstKey exactly as in GetAllData.
		/// </summary>
		public BackendReturnObject GetMyData(string tableName, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit, new FirstKey(firstKey));
		}

		public BackendReturnObject GetMyData(string tableName, string[] select)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, select);
		}

		public BackendReturnObject GetMyData(string tableName, string[] select, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit);
		}

		public BackendReturnObject GetMyData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit, tableSortOrder);
		}

		public BackendReturnObject GetMyData(string tableName, string[] select, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit, new FirstKey(firstKey));
		}

		/// <summary>
		/// Callback twins of the eight blocking GetMyData list overloads, in the same argument
		/// order and with the same firstKey-or-sort restriction.
		/// </summary>
		public void GetMyData(string tableName, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit, tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, string[] select, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, string[] select, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetMyData(string tableName, string[] select, int limit, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit, tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Last GetMyData variant; after the callback runs, nothing else happens here.
		/// </summary>
		public void GetMyData(string tableName, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetMyData(tableName, select, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Reading another player's single row needs three strings, tableName, inDate and
		/// owner_inDate. The two-string overloads further down list that owner's rows instead, so
		/// argument count alone picks between a single row and a list.
		/// </summary>
		public BackendReturnObject GetOtherData(string tableName, string inDate, string owner_inDate)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, inDate, owner_inDate);
		}

		/// <summary>
		/// Adds select to the single-row read of another player's data.
		/// </summary>
		public BackendReturnObject GetOtherData(string tableName, string inDate, string owner_inDate, string[] select)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, inDate, owner_inDate, select);
		}

		public void GetOtherData(string tableName, string inDate, string owner_inDate, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, inDate, owner_inDate, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string inDate, string owner_inDate, string[] select, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, inDate, owner_inDate, select, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Lists rows owned by owner_inDate. In these GetOtherData list forms, tableSortOrder is
		/// offered only together with firstKey.
		/// </summary>
		public BackendReturnObject GetOtherData(string tableName, string owner_inDate)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate);
		}

		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit);
		}

		/// <summary>
		/// firstKey is wrapped in a new FirstKey as elsewhere.
		/// </summary>
		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit, new FirstKey(firstKey));
		}

		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit, new FirstKey(firstKey), tableSortOrder);
		}

		/// <summary>
		/// GetOtherData(tableName, owner_inDate, null) is ambiguous, since null fits this string[]
		/// overload, the three-string single-row overload and the callback overload.
		/// </summary>
		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select);
		}

		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit);
		}

		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit, new FirstKey(firstKey));
		}

		public BackendReturnObject GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder)
		{
			return Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit, new FirstKey(firstKey), tableSortOrder);
		}

		/// <summary>
		/// Callback twins of the eight blocking GetOtherData list overloads, in the same argument
		/// order.
		/// </summary>
		public void GetOtherData(string tableName, string owner_inDate, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, limit, new FirstKey(firstKey), tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, string[] select, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		public void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit, new FirstKey(firstKey), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Fullest GetOtherData variant, with owner, columns, page size, paging key, order and
		/// callback.
		/// </summary>
		public void GetOtherData(string tableName, string owner_inDate, string[] select, int limit, string firstKey, TableSortOrder tableSortOrder, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.GetOtherData(tableName, owner_inDate, select, limit, new FirstKey(firstKey), tableSortOrder, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Inserts by calling PlayerTable.CreateData, so the target is found under CreateData
		/// rather than InsertData. param is passed by reference as given.
		/// </summary>
		public BackendReturnObject InsertData(string tableName, Param param)
		{
			return Backend.NewFunctions.PlayerTable.CreateData(tableName, param);
		}

		/// <summary>
		/// Supplies a new, empty Param on each call, so no two inserts share a Param instance.
		/// </summary>
		public BackendReturnObject InsertData(string tableName)
		{
			return Backend.NewFunctions.PlayerTable.CreateData(tableName, new Param());
		}

		public void InsertData(string tableName, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.CreateData(tableName, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Callback form of the empty insert, again with a fresh Param per call.
		/// </summary>
		public void InsertData(string tableName, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.CreateData(tableName, new Param(), delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Maps to GetAllTableList and takes no table name, so every table PlayerTable reports
		/// comes back in one result.
		/// </summary>
		public BackendReturnObject GetTableList()
		{
			return Backend.NewFunctions.PlayerTable.GetAllTableList();
		}

		public void GetTableList(Backend.BackendCallback callback)
		{
			// The forwarded callback yields a PlayerTable.BackendTableInfoReturnObject, yet it is
			// passed straight to callback. That compiles only because the type converts to what
			// Backend.BackendCallback accepts, so the caller sees it through that parameter type.
			Backend.NewFunctions.PlayerTable.GetAllTableList(delegate(PlayerTable.BackendTableInfoReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// The whole request is carried by one PlayerDataTransactionRead built by the caller;
		/// nothing is added or checked before forwarding.
		/// </summary>
		public BackendReturnObject TransactionRead(PlayerDataTransactionRead playerDataTransactionRead)
		{
			return Backend.NewFunctions.PlayerTable.TransactionRead(playerDataTransactionRead);
		}

		public void TransactionRead(PlayerDataTransactionRead playerDataTransactionRead, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.TransactionRead(playerDataTransactionRead, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// The whole write request is carried by one PlayerDataTransactionWrite built by the
		/// caller; nothing is added or checked before forwarding.
		/// </summary>
		public BackendReturnObject TransactionWrite(PlayerDataTransactionWrite playerDataTransactionWrite)
		{
			return Backend.NewFunctions.PlayerTable.TransactionWrite(playerDataTransactionWrite);
		}

		/// <summary>
		/// The parameter name here is playerDataTransaction, not playerDataTransactionWrite as in
		/// the blocking form, so callers using named arguments must spell it differently in each
		/// form.
		/// </summary>
		public void TransactionWrite(PlayerDataTransactionWrite playerDataTransaction, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.TransactionWrite(playerDataTransaction, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Overwrites another player's row located by inDate and owner_inDate with the fields in
		/// param, passed through by reference.
		/// </summary>
		public BackendReturnObject UpdateOtherData(string tableName, string inDate, string owner_inDate, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateOtherData(tableName, inDate, owner_inDate, param);
		}

		public void UpdateOtherData(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateOtherData(tableName, inDate, owner_inDate, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Same update on the caller's own row, located by inDate alone.
		/// </summary>
		public BackendReturnObject UpdateMyData(string tableName, string inDate, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateMyData(tableName, inDate, param);
		}

		public void UpdateMyData(string tableName, string inDate, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateMyData(tableName, inDate, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Updates the caller's latest row in tableName; PlayerTable chooses the row, since no key
		/// is supplied.
		/// </summary>
		public BackendReturnObject UpdateMyLatestData(string tableName, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateMyLatestData(tableName, param);
		}

		public void UpdateMyLatestData(string tableName, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateMyLatestData(tableName, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Forwards to UpdateOtherDataByOperation, so the WithCalculation name here matches
		/// ByOperation in PlayerTable. The only difference from UpdateOtherData at this layer is
		/// the target method; how param's contents are applied is up to PlayerTable.
		/// </summary>
		public BackendReturnObject UpdateOtherDataWithCalculation(string tableName, string inDate, string owner_inDate, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateOtherDataByOperation(tableName, inDate, owner_inDate, param);
		}

		public void UpdateOtherDataWithCalculation(string tableName, string inDate, string owner_inDate, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateOtherDataByOperation(tableName, inDate, owner_inDate, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Own-row calculation update located by inDate; forwards to UpdateMyDataByOperation.
		/// </summary>
		public BackendReturnObject UpdateMyDataWithCalculation(string tableName, string inDate, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateMyDataByOperation(tableName, inDate, param);
		}

		public void UpdateMyDataWithCalculation(string tableName, string inDate, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateMyDataByOperation(tableName, inDate, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}

		/// <summary>
		/// Calculation update of the caller's latest row, forwarding to
		/// UpdateMyLatestDataByOperation with no key, so PlayerTable picks the row.
		/// </summary>
		public BackendReturnObject UpdateMyLatestDataWithCalculation(string tableName, Param param)
		{
			return Backend.NewFunctions.PlayerTable.UpdateMyLatestDataByOperation(tableName, param);
		}

		/// <summary>
		/// Callback form of the latest-row calculation update; as everywhere here, the result
		/// reaches callback untouched.
		/// </summary>
		public void UpdateMyLatestDataWithCalculation(string tableName, Param param, Backend.BackendCallback callback)
		{
			Backend.NewFunctions.PlayerTable.UpdateMyLatestDataByOperation(tableName, param, delegate(BackendReturnObject afterCallback)
			{
				callback(afterCallback);
			});
		}
	}
}
