/*
 * Exercises each operationMySql entry point against the live database: the query helpers, the
 * write helpers and their row counts, a transaction undone and then kept, and stored procedures
 * made for the test and dropped afterwards. Every test writes only rows whose TO_EMAIL ends in
 * @test.example, which Select, Count and the inherited Dispose all filter on. xUnit builds a fresh
 * instance, and so a fresh o, for each test.
 */
using System.Data;
using MySql.Data.MySqlClient;
using Xunit;

namespace CyraLix.Tests
{
    /// <summary>
    /// operationMySql called directly with the connection that App.config gives; the rows live in
    /// COURIER_DIV_DEPT_EMAIL, marked by addresses at test.example.
    /// </summary>
    public class OperationMySqlTests : Db
    {
        const string Select = "SELECT TO_EMAIL FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL LIKE '%@test.example' ORDER BY TO_EMAIL";
        readonly operationMySql o = new operationMySql();

        /// <summary>
        /// Closes o's connection before the inherited Dispose deletes the marked rows through its
        /// own operationMySql.
        /// </summary>
        public override void Dispose()
        {
            o.closecon();
            base.Dispose();
        }

        /// <summary>
        /// Counts through a new operationMySql rather than o; MySQL returns COUNT(*) as BIGINT,
        /// hence the cast to long.
        /// </summary>
        static long Count()
        {
            return (long)new operationMySql().DTSET("SELECT COUNT(*) FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL LIKE '%@test.example'").Tables[0].Rows[0][0];
        }

        [Fact]
        public void ReadingReturnsTheRowsOfAQuery()
        {
            Rule("A", "B", null, "a@test.example");
            Rule("A", "B", null, "b@test.example");

            // DTSET puts its result in a table named DEV; index 1 is the second row of the ordered
            // Select.
            Assert.Equal("b@test.example", o.DTSET(Select).Tables["DEV"].Rows[1]["TO_EMAIL"]);
            Assert.Equal(2, o.TableDset(Select, "RULES").Tables["RULES"].Rows.Count);
            DataTable table = new DataTable();
            // DaDsSet hands back an adapter, and Fill returns how many rows it loaded.
            Assert.Equal(2, o.DaDsSet(Select).Fill(table));
            using (MySqlDataReader reader = o.datadisp(Select))
            {
                Assert.True(reader.Read());
                Assert.Equal("a@test.example", reader.GetString(0));
            }
        }

        [Fact]
        public void WritingChangesRowsAndReturnsTheCount()
        {
            Assert.Equal(1, o.sqinsert("INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES ('A', 'B', NULL, 'a@test.example')"));
            Assert.Equal(1, o.QueryParamExec("INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES ('A', 'B', NULL, @to)", new MySqlParameter("@to", "b@test.example")));
            // Both rows inserted above match the LIKE, so the update reports 2.
            Assert.Equal(2, o.sqedit("UPDATE COURIER_DIV_DEPT_EMAIL SET DEPT_CODE = 'D' WHERE TO_EMAIL LIKE '%@test.example'"));
            Assert.Equal(1, o.sqdelete("DELETE FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL = 'a@test.example'"));
            Assert.Equal(1, Count());
        }

        [Fact]
        public void RollbackLeavesNoRowAndCommitKeepsIt()
        {
            o.Trans_Begin();
            o.sqinsert("INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES ('A', 'B', NULL, 'a@test.example')");
            o.Trans_Rollback();
            // The insert inside the rolled-back transaction must leave the count at zero.
            Assert.Equal(0, Count());

            o.Trans_Begin();
            o.sqinsert("INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES ('A', 'B', NULL, 'a@test.example')");
            o.Trans_Commit();
            Assert.Equal(1, Count());
        }

        [Fact]
        public void StoredProceduresRunWithAndWithoutParameters()
        {
            // The finally block drops all three procedures even when an assertion fails.
            Exec(@"CREATE OR REPLACE PROCEDURE cyralix_test_add(IN p_to VARCHAR(255))
                   INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES ('A', 'B', NULL, p_to)");
            Exec(@"CREATE OR REPLACE PROCEDURE cyralix_test_clear()
                   DELETE FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL LIKE '%@test.example'");
            // Each call appends one x to DEPT_CODE of the matching row, turning NULL into x, then
            // xx, so the value read back shows how many times the procedure ran.
            Exec(@"CREATE OR REPLACE PROCEDURE cyralix_test_get(IN p_to VARCHAR(255), OUT p_table VARCHAR(64))
                   BEGIN SET p_table = 'RULES';
                   UPDATE COURIER_DIV_DEPT_EMAIL SET DEPT_CODE = CONCAT(IFNULL(DEPT_CODE, ''), 'x') WHERE TO_EMAIL = p_to;
                   SELECT TO_EMAIL, DEPT_CODE FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL = p_to; END");
            try
            {
                Assert.Equal(1, o.ProcedureExec("cyralix_test_add", new MySqlParameter("p_to", "a@test.example")));
                // The procedure declares p_table as OUT, so it is passed as an output parameter.
                using (MySqlDataReader reader = o.ProcGetData("cyralix_test_get", new MySqlParameter("p_to", "a@test.example"),
                    new MySqlParameter("p_table", MySqlDbType.VarChar) { Direction = ParameterDirection.Output }))
                {
                    Assert.True(reader.Read());
                    Assert.Equal("a@test.example", reader.GetString(0));
                }
                DataSet set = o.ProcGetDataSet("cyralix_test_get", new MySqlParameter("p_to", "a@test.example"),
                    new MySqlParameter("p_table", MySqlDbType.VarChar) { Direction = ParameterDirection.Output });
                // The result table is found under RULES, the value the procedure writes into
                // p_table.
                Assert.Equal("a@test.example", set.Tables["RULES"].Rows[0]["TO_EMAIL"]);
                // Once by ProcGetData, once by ProcGetDataSet: the procedure runs once a call.
                Assert.Equal("xx", set.Tables["RULES"].Rows[0]["DEPT_CODE"]);
                // The clear procedure deletes the single row left, so it reports 1 and the count
                // drops to 0.
                Assert.Equal(1, o.ProcExecNoParam("cyralix_test_clear"));
                Assert.Equal(0, Count());
            }
            finally
            {
                Exec("DROP PROCEDURE cyralix_test_add");
                Exec("DROP PROCEDURE cyralix_test_clear");
                Exec("DROP PROCEDURE cyralix_test_get");
            }
        }
    }
}
