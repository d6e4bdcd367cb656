using BackEnd.Functions;
using BackEnd.Game.PlayerData;

namespace BackEnd
{
    /// <summary>
    /// 트랜잭션에 getList, getOtherList, getMyList를 처리하기 위한 클래스입니다
    /// ex) 트랜잭션에 getList를 사용하고 싶은 경우 : Backend.BaseData.AddGetAllLatestData("테이블명");
    /// ex) 트랜잭션에 getOtherList를 사용하고 싶은 경우 : Backend.BaseData.AddGetOtherLatestData("테이블명", 회원의 index);
    /// ex) 트랜잭션에 getMyList를 사용하고 싶은 경우 : Backend.BaseData.AddGetMyLatestData("테이블명");
    /// </summary>
    public class PlayerDataTransactionRead : PlayerTableTransaction
    {

        /// <summary>
        /// 스키마의 inDate를 기준으로 insert된 특정 '타유저'의 정보를 가져옵니다
        /// ex) Backend.PlayerData.AddGetOtherData("Sample", "0000000000"); // Sample table의 0000000000 유저의 info 출력
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">유저의 index</param>
        /// <param name="owner_inDate">게임정보의 index</param>
        public PlayerDataTransactionRead AddGetOtherData(string tableName, string inDate, string owner_inDate)
        {
            // Each Add method appends one entry and returns this, so calls can be chained; entries
            // keep the order they were added in.
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Get;
            item.table = tableName;
            // Both inDate and ownerInDate are set, so BuildRequest sends both and leaves out any
            // where clause.
            item.inDate = inDate;
            item.ownerInDate = owner_inDate;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate가 가장 최신인(UpdatedAt 칼럼 기준으로) 모든 '유저'의 정보를 가져옵니다
        /// ex) Backend.PlayerData.AddGetAllLatestData("Sample");
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        public PlayerDataTransactionRead AddGetAllLatestData(string tableName)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Get;
            item.table = tableName;
            // An empty Where with no conditions; BuildRequest sends it because inDate stays null.
            item.where = new Where();
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate가 가장 최신인(UpdatedAt 칼럼 기준으로) 특정 '타유저'의 정보를 가져옵니다
        /// ex) Backend.PlayerData.AddGetOtherLatestData("Sample", "0000000");
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="owner_inDate">게임정보의 inDate</param>
        public PlayerDataTransactionRead AddGetOtherLatestData(string tableName, string owner_inDate)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Get;
            item.table = tableName;
            Where where = new Where();
            where.Equal(ownerIndate, owner_inDate);
            item.where = where;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate가 가장 최신인(UpdatedAt 칼럼 기준으로) '로그인한 유저'의 정보를 가져옵니다
        /// ex) Backend.PlayerData.AddGetMyLatestData("Sample"); // Sample table에 insert된 유저의 INDATE가 최신인 slot을 출력
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        public PlayerDataTransactionRead AddGetMyLatestData(string tableName)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Get;
            item.table = tableName;
            Where _where = new Where();
            // Backend.PlayerInDate is read when this method is called, not when the transaction is
            // sent, so the entry keeps whichever player was logged in at that time.
            _where.Equal(ownerIndate, Backend.PlayerInDate);
            item.where = _where;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate를 기준으로 insert된 '로그인한 유저'의 정보를 가져옵니다
        /// ex) Backend.PlayerData.AddGetMyData("Sample", "0000000000"); // Sample 테이블의 0000000000 유저의 info 출력
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">유저의 index</param>
        public PlayerDataTransactionRead AddGetMyData(string tableName, string inDate)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Get;
            item.table = tableName;
            item.inDate = inDate;
            // The owner is the logged-in player at call time, so this only ever reads the caller's
            // own rows.
            item.ownerInDate = BackEnd.Backend.PlayerInDate;
            playerDataTransactionDatas.Add(item);

            return this;
        }
    }

    /// <summary>
    /// 트랜잭션에 queryPlayerDataTransactionInsert, queryPlayerDataTransactionUpdate, queryPlayerDataTransactionDelete를
    /// 처리하기 위한 클래스입니다
    /// ex) 트랜잭션에 queryPlayerDataTransactionInsert를 사용하고 싶은 경우
    /// : Backend.BaseData.AddInsert("테이블명", Backend.BaseData.Param);
    /// ex) 트랜잭션에 queryPlayerDataTransactionUpdate를 사용하고 싶은 경우
    /// : Backend.BaseData.AddUpdateOtherData("테이블명", 회원의 index, 게임정보의 index, Backend.BaseData.Param);
    /// : Backend.BaseData.AddUpdateMyLatestData("테이블명", Backend.BaseData.Param);
    /// : Backend.BaseData.AddUpdateMyData("테이블명", 회원의 index, Backend.BaseData.Param);
    /// ex) 트랜잭션에 queryPlayerDataTransactionDelete를 사용하고 싶은 경우
    /// : Backend.BaseData.AddDeleteOtherData("테이블명", 회원의 index, 게임정보의 index);
    /// : Backend.BaseData.AddDeleteMyLatestData("테이블명");
    /// : Backend.BaseData.AddDeleteMyData("테이블명", 회원의 index);
    /// </summary>
    public class PlayerDataTransactionWrite : PlayerTableTransaction
    {
        /// <summary>
        /// 특정 유저의 정보에 insert하기 위한 쿼리 입니다
        /// ex) Backend.PlayerData.AddInsert("nameforchange", Backend.PlayerData.Param);
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="param">insert할 칼럼과 값</param>
        public PlayerDataTransactionWrite AddInsert(string tableName, Param param)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Put;
            item.table = tableName;
            // Param is stored by reference, so changes made to it before sending also appear in
            // the request.
            item.param = param;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate로 '타유저'의 데이터를 update하는 쿼리입니다
        /// ex) Backend.PlayerData.AddUpdateOtherData("Sample", "0000000000", "0000000", Backend.PlayerData.Param);
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">수정하고자 하는 유저의 index</param>
        /// <param name="owner_inDate">게임정보의 index</param>
        /// <param name="param">변경하고자 하는 칼럼명과 값</param>
        public PlayerDataTransactionWrite AddUpdateOtherData(string tableName, string inDate, string owner_inDate,
            Param param)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Update;
            item.table = tableName;
            item.inDate = inDate;
            // BuildRequest only sends ownerInDate when inDate is not empty.
            item.ownerInDate = owner_inDate;
            item.param = param;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate로 insert된 '타유저'의 정보를 지우기 위한 쿼리 입니다 
        /// ex) Backend.PlayerData.AddDeleteOtherData("Sample_c", "0000000000", "0000000");
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">삭제하고자 하는 유저의 index </param>
        /// <param name="owner_inDate">게임정보의 index</param>
        public PlayerDataTransactionWrite AddDeleteOtherData(string tableName, string inDate, string owner_inDate)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Delete;
            // Deletes pick rows by inDate; the ownerInDate is only sent together with it.
            item.inDate = inDate;
            item.table = tableName;
            item.ownerInDate = owner_inDate;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 최신 inDate에 insert된 '로그인한 유저'의 정보를 update하는 쿼리 입니다
        /// ex) Backend.PlayerData.AddUpdateMyLatestData("Sample", Backend.PlayerData.Param);
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="param">변경하고자 하는 칼럼명과 값</param>
        public PlayerDataTransactionWrite AddUpdateMyLatestData(string tableName, Param param)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Update;
            item.table = tableName;
            Where _where = new Where();
            // Without an inDate the update targets rows through this where clause on the current
            // player's owner inDate.
            _where.Equal(ownerIndate, Backend.PlayerInDate);
            item.where = _where;
            item.param = param;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate로 '로그인한 유저'의 정보를 update하는 쿼리입니다
        /// ex) Backend.PlayerData.AddUpdateMyData("Sample", "0000000000", Backend.PlayerData.Param);
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">수정하고자 하는 유저의 index</param>
        /// <param name="param">변경하고자 하는 칼럼명과 값</param>
        public PlayerDataTransactionWrite AddUpdateMyData(string tableName, string inDate, Param param)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Update;
            item.table = tableName;
            item.inDate = inDate;
            // The owner is taken from the logged-in player at call time.
            item.ownerInDate = Backend.PlayerInDate;
            item.param = param;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 최신 inDate에 insert된 '로그인한 유저'의 정보를 지우는 쿼리 입니다
        /// ex) Backend.PlayerData.AddDeleteMyLatestData("Sample");
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        public PlayerDataTransactionWrite AddDeleteMyLatestData(string tableName)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Delete;
            item.table = tableName;
            Where _where = new Where();
            // Deletes by where clause, because no inDate is set on this entry.
            _where.Equal(ownerIndate, Backend.PlayerInDate);
            item.where = _where;
            playerDataTransactionDatas.Add(item);

            return this;
        }

        /// <summary>
        /// 스키마의 inDate로 insert된 '로그인한 유저'의 정보를 지우기 위한 쿼리 입니다
        /// ex) Backend.PlayerData.AddDeleteMyData("Sample", "0000000000");
        /// </summary>
        /// <param name="tableName">테이블 이름</param>
        /// <param name="inDate">스키마의 index</param>
        public PlayerDataTransactionWrite AddDeleteMyData(string tableName, string inDate)
        {
            PlayerTableTransactionData item = new PlayerTableTransactionData();
            item.action = TransactionAction.Delete;
            item.inDate = inDate;
            item.table = tableName;
            // Uses the current player's inDate, so this can only delete the caller's own row.
            item.ownerInDate = Backend.PlayerInDate;
            playerDataTransactionDatas.Add(item);

            return this;
        }


    }

}
