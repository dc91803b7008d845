/*
 * Reads one worksheet of an Excel workbook into a DataTable through the Jet OLE DB provider,
 * opening the file given by path and selecting every row of the named sheet.
 */
namespace VelveTia.Data.Helper
{
    using System;
    using System.Data;
    using System.Data.OleDb;

    public static class OfficeHelper
    {
        public static DataTable GetExcelSheet(string filePath, string sheetName)
        {
            string connstr = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + filePath + ";Extended Properties=Excel 8.0;";
            OleDbConnection conn = new OleDbConnection(connstr);
            try
            {
                conn.Open();
                OleDbDataAdapter da = null;
                DataTable dt = new DataTable();
                // The sheet name is bracket-quoted with any "]" doubled so it stays inside the
                // brackets; a null name becomes empty brackets.
                string querystr = "select * from [" + (sheetName ?? string.Empty).Replace("]", "]]") + "]";
                da = new OleDbDataAdapter(querystr, connstr);
                da.Fill(dt);
                conn.Close();
                return dt;
            }
            catch
            {
                // On any failure the connection is closed if still open, then the original
                // exception is rethrown.
                if ((conn != null) && (conn.State != ConnectionState.Closed))
                {
                    conn.Close();
                }
                throw;
            }
        }
    }
}
