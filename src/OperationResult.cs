namespace mitedex
{
    /// <summary>
    /// The reply to a save or delete, or the error of a failed request in Message.
    /// </summary>
    public class OperationResult
    {
        //Data Members
        private ulong? rowsinserted = null;
        private ulong? rowsupdated = null;
        private ulong? rowsdeleted = null;
        private ulong? insertid = null;
        private string message = "";

        //Accessors
        public ulong? RowsInserted { get { return rowsinserted; } }
        public ulong? RowsUpdated { get { return rowsupdated; } }
        public ulong? RowsDeleted { get { return rowsdeleted; } }
        /// <summary>
        /// The key given to the first inserted row, 0 where none was inserted.
        /// </summary>
        public ulong? InsertID { get { return insertid; } }
        public string Message { get { return message; } }

        //Constructors
        public OperationResult()
        {

        }

        public OperationResult(ulong? RowsInserted, ulong? RowsUpdated, ulong? RowsDeleted, ulong? InsertID, string Message)
        {
            rowsinserted = RowsInserted;
            rowsupdated = RowsUpdated;
            rowsdeleted = RowsDeleted;
            insertid = InsertID;
            message = Message;
        }
    }
}
