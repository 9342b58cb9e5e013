using System;
using System.Linq;
using MySql.Data.MySqlClient;
using Xunit;

// The program's runs and these tests share the tables and the outbox.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CyraLix.Tests
{
    /// <summary>
    /// Test rows are marked by a COURIER_NO starting with TST and addresses at test.example, so
    /// that Dispose removes them and leaves the tables as they were.
    /// </summary>
    public abstract class Db : IDisposable
    {
        protected static int Exec(string sql, params object[] values)
        {
            operationMySql o = new operationMySql();
            try
            {
                return o.QueryParamExec(sql, values.Select((v, i) => new MySqlParameter("@p" + i, v ?? DBNull.Value)).ToArray());
            }
            finally { o.closecon(); }
        }

        protected static void Parcel(string name, string email, string divDept, string courierNo, string ack = null, string printed = null)
        {
            Exec(@"INSERT INTO COURIER_INCOMING_MASTER (ENTRY_DATE, RECEIVER_NAME, RECEIVER_Email, DIV_DEPT, ACK_DATE, COURIER_NO, COURIER_Name, PRINT_DATE)
                   VALUES ('2026-12-10 14:05', @p0, @p1, @p2, @p3, @p4, 'BlueDart', @p5)", name, email, divDept, ack, courierNo, printed);
        }

        protected static void Rule(string companyDiv, string branch, string dept, string to)
        {
            Exec("INSERT INTO COURIER_DIV_DEPT_EMAIL VALUES (@p0, @p1, @p2, @p3)", companyDiv, branch, dept, to);
        }

        public virtual void Dispose()
        {
            Exec("DELETE FROM COURIER_INCOMING_MASTER WHERE COURIER_NO LIKE 'TST%'");
            Exec("DELETE FROM COURIER_DIV_DEPT_EMAIL WHERE TO_EMAIL LIKE '%@test.example'");
        }
    }
}
