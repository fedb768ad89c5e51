/*
 * The contract that DbContext fulfils and the builders depend on; each builder holds an IDbContext
 * and runs its SQL through Execute, Query or Scalar.
 */
using System;
using System.Collections.Generic;

namespace Bralera.Data
{
    /// <summary>A unit of work on one database connection.</summary>
    public interface IDbContext : IDisposable
    {
        IDbContext UseTransaction(bool useTransaction);
        void Commit();
        void Rollback();
        InsertBuilder Insert(string table);
        InsertBuilder Insert<T>(string table, T model);
        SqlBuilder Sql(string sql, params object[] parameters);
        int Execute(string sql, IList<object> parameters, string prefix = "@p");
        List<Dictionary<string, object>> Query(string sql, IList<object> parameters, string prefix = "@p");
        object Scalar(string sql, IList<object> parameters, string prefix = "@p");
        InsertBuilder Insert(string table, object model);
        SelectBuilder Select<T>(string fields);
    }
}
