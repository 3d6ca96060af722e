using System.Data;
using System.Data.SqlClient;

namespace com.Daldezo.Persistence
{
    /// <summary>
    /// Runs a stored procedure, i.e. the database function of that name, with the values of the
    /// given parameters in order (empty slots are left out), in the current session.
    /// </summary>
    public interface ISqlDao
    {
        DataSet GetDatasetByStoredProcedure(string spName, SqlParameter[] parms);

        IDataReader GetDataReaderByStoredProcedure(string spName, SqlParameter[] parms);
    }
}
