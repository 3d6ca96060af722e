using System.Collections.Generic;
using System.Data.SqlClient;

namespace com.Daldezo.Service
{
    public interface IGenericMgr : IQueryMgr
    {
        void Create(object instance);

        void Update(object instance);

        void Delete(object instance);

        void Delete<T>(IList<T> instances);

        void BatchInsert<T>(IList<T> instances);

        void BulkInsert<T>(IList<T> instances);

        void FlushSession();

        /// <summary>
        /// Calls the database function of that name with the parameters' values in order.
        /// </summary>
        void ExecuteStoredProcedure(string procedureName, SqlParameter[] parameters);
    }
}
