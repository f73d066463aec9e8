/*
 * Deletes the t_saas_cache rows whose key column matches the given key and returns the statement's
 * scalar result as text.
 */
using System.Collections.Generic;
using System.Linq;

namespace CashRegisterApp.PrintModelService.Components
{
    public partial class CacheData
    {

        public static string removeItem(string key)
        {



            // The key is bound as @key, not spliced into the SQL text.
            List<System.Data.SQLite.SQLiteParameter> paras = new List<System.Data.SQLite.SQLiteParameter>(){
          new System.Data.SQLite.SQLiteParameter("@key",key)
           };
            object rs = CashRegisterApp.Common.DataAccess.SqliteAccess.ExecuteScalar("delete from t_saas_cache where k = @key", paras);
            // A null scalar result becomes an empty string.
            if (rs != null)
            {
                return rs.ToString();
            }
            else
            {
                return "";
            }
            
        }
    }
}
