using System.Data;
using MySql.Data.MySqlClient;

/// <summary>
/// Thin wrapper over one MySqlConnection that every call shares; reader, adapter and command
/// members are reused, so one instance should serve one caller at a time.
/// </summary>
public class operationMySql
    {

        MySqlConnection con;
        MySqlCommand cmd;
        MySqlTransaction trans;

        /// <summary>
        /// Used only by the parameterless constructor; changing it after construction has no effect
        /// on the connection already built. The appSettings key ConnectionString overrides the
        /// default below.
        /// </summary>
        public string ConnectionString = System.Configuration.ConfigurationManager.AppSettings["ConnectionString"] ?? "Server=172.16.139.198;userid=root;password=<DB_PASSWORD>;Database=quaravio_courier;SslMode=None;";
                           
    #region CONNECTION AND TRANSACTIONS

        /// <summary>
        /// constructor for database connection with default connection.
        /// </summary>
        public operationMySql()
        {
                // Only builds the connection object; nothing opens until a method that checks
                // State runs, so construction never touches the server.
                con = new MySqlConnection(ConnectionString);
        }

        ///<summary>
        ///Constructor for database connection with specific connection.
        ///</summary>
        public operationMySql(string ConnStr)
        {
                con = new MySqlConnection(ConnStr);
        }

        ///<summary>
        ///SqlTransection: Begin
        /// </summary>
        public void Trans_Begin()
        {
                if (con.State != ConnectionState.Open) con.Open();
                // The transaction lives only in the field; commands created later by this class
                // are not given it, so it covers only what the server ties to this connection.
                trans = con.BeginTransaction();
        }

        /// <summary>
        /// Open New connection.
        /// </summary>        
        public void open_con()
        {
            if (con.State != ConnectionState.Open) con.Open();
        }

        ///<summary>
        ///SqlTransection: Commit
        /// </summary>
        public void Trans_Commit()
        {
                // Closes the connection as well, so a later call on this instance reopens it
                // outside any transaction. Calling this before Trans_Begin fails on the unset
                // field.
                trans.Commit();
                con.Close();
        }

        ///<summary>
        ///SqlTransection: Rollback
        /// </summary>
        public void Trans_Rollback()
        {
                // Same rule as Trans_Commit: the connection is closed afterwards, and trans must
                // have been set by Trans_Begin.
                trans.Rollback();
                con.Close();
        }

    #endregion

    #region USER DEFINED DATABASE METHODS

        /// <summary>
        /// Executing Query and Return DataSet with Table Name.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>Dataset</returns>
        public DataSet DTSET(string sqlstr)
        {
                // The adapter opens and closes the connection itself when it is closed, and leaves
                // it open when it was already open.
                DataSet dset = new DataSet();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlstr, con);
                // The result table is always named "DEV"; callers that read Tables[0] do not
                // depend on the name.
                da.Fill(dset, "DEV");
                return dset;
        }

        /// <summary>
        /// Executing Query and Return Data Adapter.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>Data Adapter</returns>
        public MySqlDataAdapter DaDsSet(string sqlstr)
        {
                return new MySqlDataAdapter(sqlstr, con);
        }

        /// <summary>
        /// Executing Query and Return Dataset with Given Table Name.
        /// </summary>
        /// <param name="sqlstr">The sqlstr.</param>
        /// <param name="tablestr">The tablestr.</param>
        /// <returns>Dataset</returns>
        public DataSet TableDset(string sqlstr, string tablestr)
        {
                DataSet dset = new DataSet();
                MySqlDataAdapter da = new MySqlDataAdapter(sqlstr, con);
                da.Fill(dset, tablestr);
                return dset;
        }

        /// <summary>
        /// Executing query and return Data Reader.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>Data Reader</returns>
        public MySqlDataReader datadisp(string sqlstr)
        {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(sqlstr, con);
                // The reader holds the connection busy until it is closed; any other command on
                // this instance before then fails.
                return cmd.ExecuteReader();
        }

        /// <summary>
        /// Executing insert query.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>No of Affected Row</returns>
        public int sqinsert(string sqlstr)
        {
            int ret;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(sqlstr, con);
                ret = cmd.ExecuteNonQuery();
                // The disposed command stays in the cmd field, so cmd only ever refers to the last
                // command run.
                cmd.Dispose();
                return ret;
        }

        /// <summary>
        /// Executing update query.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>No of Affected Row</returns>
        public int sqedit(string sqlstr)
        {
            int ret;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(sqlstr, con);
                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
                return ret;
        }

        /// <summary>
        /// Executing delete query.
        /// </summary>
        /// <param name="sqlstr">Query</param>
        /// <returns>No of Affected Row</returns>
        public int sqdelete(string sqlstr)
        {
            int ret;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(sqlstr, con);
                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
                return ret;
        }

     
        /// <summary>
        /// Closing Database Connection
        /// </summary>
        public void closecon()
        {
            con.Close();
            // After Dispose this instance cannot be reopened; a new operationMySql is needed.
            con.Dispose();
        }

        /// <summary>
        /// Store procedure for execution with parameter
        /// </summary>
        /// <param name="SqlStr">storeprocedurename</param>
        /// <param name="Param">parameter</param>
        /// <returns>No of Affected Row</returns>
        public int ProcedureExec(string SqlStr, params MySqlParameter[] Param)
        {
            int ret;
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(SqlStr, con);
                cmd.CommandType = CommandType.StoredProcedure;
                // The command was just created, so clearing is a no-op kept alongside the copy
                // loop below.
                cmd.Parameters.Clear();

                for (int i = 0; i < Param.Length; i++)
                {
                    // Adding a MySqlParameter ties it to this command; reusing the same parameter
                    // object on another command while this one holds it fails.
                    cmd.Parameters.Add(Param[i]);
                }

                ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
                return ret;
        }

        public int QueryParamExec(string SqlStr, params MySqlParameter[] Param)
        {
            int ret;
            if (con.State != ConnectionState.Open)
            {
                con.Open();
            }
            // Runs plain SQL text with parameters, unlike ProcedureExec, which runs a stored
            // procedure by name.
            cmd = new MySqlCommand(SqlStr, con);
                        
            cmd.Parameters.Clear();

            for (int i = 0; i < Param.Length; i++)
            {
                cmd.Parameters.Add(Param[i]);
            }

            ret = cmd.ExecuteNonQuery();
            cmd.Dispose();
            return ret;
        }

        /// <summary>
        /// Store procedure for execution with parameter and returned Reader
        /// </summary>
        /// <param name="SqlStr">storeprocedurename</param>
        /// <param name="Param">parameter</param>
        /// <returns>Data Reader</returns>
        public MySqlDataReader ProcGetData(string SqlStr, params MySqlParameter[] Param)
        {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(SqlStr, con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();

                for (int i = 0; i < Param.Length; i++)
                {
                    cmd.Parameters.Add(Param[i]);
                }

                return cmd.ExecuteReader();
        }

        /// <summary>
        /// Store procedure for execution with parameter and return Dataset
        /// </summary>
        /// <param name="SqlStr">storeprocedurename</param>
        /// <param name="Param">parameter</param>
        /// <returns>Dataset</returns>
        public DataSet ProcGetDataSet(string SqlStr, params MySqlParameter[] Param)
        {
                if (con.State != ConnectionState.Open)
                {
                    con.Open();
                }
                cmd = new MySqlCommand(SqlStr, con);
                cmd.CommandType = CommandType.StoredProcedure;
                cmd.Parameters.Clear();

                for (int i = 0; i < Param.Length; i++)
                {
                    cmd.Parameters.Add(Param[i]);
                }
                MySqlDataAdapter da = new MySqlDataAdapter(cmd);

                DataSet dset = new DataSet();

                 // The procedure runs once, inside Fill. The last parameter, read after execution
                 // (normally an output value), then names the result tables as Fill(dset, name)
                 // would; an empty Param array makes the index -1 and throws.
                 da.Fill(dset);
                 string tablestr = cmd.Parameters[Param.Length - 1].Value.ToString();
                 for (int i = 0; i < dset.Tables.Count; i++)
                 {
                     dset.Tables[i].TableName = tablestr + (i == 0 ? "" : i.ToString());
                 }
                 cmd.Dispose();
                return dset;
        }


        /// <summary>
        /// Stored procedure execution without param
        /// </summary>
        /// <param name="sqin">Procedure Name</param>
        /// <returns>No of Effected Row</returns>
        public int ProcExecNoParam(string sqin)
        {
                // Checks only for Closed, unlike the other methods; a Broken connection is not
                // reopened here.
                if (con.State == ConnectionState.Closed)
                {
                    con.Open();
                }

                cmd = new MySqlCommand(sqin, con);
                cmd.CommandType = CommandType.StoredProcedure;
                int ret = cmd.ExecuteNonQuery();
                cmd.Dispose();
                return ret;
        }

      #endregion
    }
