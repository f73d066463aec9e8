/*
 * Stores string key/value pairs in the SQLite table t_saas_goods_pweigher, with setItem writing
 * and getItem reading by key k. Both build SQL text by concatenation after passing each key and
 * value through SqlQuote.
 */
using Newtonsoft.Json;
using CashRegisterApp.Common.AppConfig;
using CashRegisterApp.Common.DataAccess;
using CashRegisterApp.Common.LogManager;
using System;
using CashRegisterApp.Common.Entity;
using CashRegisterApp.Common.Tools;
using CashRegisterApp.Common.NetWork;
using System.IO.Compression;
using CefSharp;

namespace CashRegisterApp.HtmlEventBound.Components
{
    public class GoodspWeigher
    {

		/// <summary>
		/// Upserts the pair: it inserts when the lookup returns no row or an empty k, and otherwise
		/// updates v. It returns the ExecuteNonQuery result as text.
		/// </summary>
		public static string setItem(string key, string value)
        {

            object obj = SqliteAccess.ExecuteScalar("select k from t_saas_goods_pweigher where k = '" + SqlQuote(key) + "'");
            if (obj == null || String.IsNullOrEmpty(obj.ToString()))
            {
                return SqliteAccess.ExecuteNonQuery("insert into t_saas_goods_pweigher(k,v) values('" + SqlQuote(key) + "','" + SqlQuote(value) + "')").ToString();
            }

            return SqliteAccess.ExecuteNonQuery("update t_saas_goods_pweigher set v='" + SqlQuote(value) + "' where k='" + SqlQuote(key) + "'").ToString();
        }

        public static string getItem(string key)
        {
            object obj = SqliteAccess.ExecuteScalar("select v from t_saas_goods_pweigher where k = '" + SqlQuote(key) + "'");
            // When no row exists, the method returns an empty string, the same as a stored empty
            // value.
            if (obj != null)
            {
                return obj.ToString();
            }

            return "";
        }

        private static string SqlQuote(string text)
        {
            // Doubles each single quote so the text stays inside its '...' literal, for example
            // it's becomes it''s. A null stays null and concatenates as empty.
            return text == null ? null : text.Replace("'", "''");
        }
    }
}
