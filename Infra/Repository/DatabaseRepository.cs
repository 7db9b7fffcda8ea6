/*
 * Runs SQL commands on one caller-supplied SqlConnection, which must already be open. PersistData
 * and RunCommand take a prepared command, while DinamicSearch and DinamicUpdate build their
 * command text from string pieces. Each method stores the command in a shared field, sets a
 * 5000-second timeout and the connection, and disposes the command in finally. Errors are rethrown
 * as a plain Exception carrying the original message and Source.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Inside.TrocaUnidade.Infra.Repository
{
    public class DatabaseRepository
    {
        private SqlConnection _dbConnection;
        /// <summary>
        /// Holds only the latest command, which every method overwrites.
        /// </summary>
        private SqlCommand _command;

        public DatabaseRepository(SqlConnection dbConnection)
        {
            _dbConnection = dbConnection;
        }

        public void PersistData(SqlCommand command)
        {
            try
            {
                _command = command;
                // CommandTimeout counts seconds, so one statement may run over 83 minutes.
                _command.CommandTimeout = 5000;
                _command.Connection = _dbConnection;
                _command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao atualizar a informação na base! \n\r" + ex.Message) { Source = ex.Source };
            }
            finally
            {
                // The caller's command is disposed here and cannot be reused after the call.
                _command.Dispose();
            }
        }

        public DataTable RunCommand(SqlCommand command)
        {
            try
            {
                _command = command;
                _command.CommandTimeout = 5000;
                _command.Connection = _dbConnection;
                DataTable dt = new DataTable();
                dt.Load(_command.ExecuteReader());
                
                return dt;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao buscar os dados no banco! \n\r" + ex.Message) { Source = ex.Source };
            }
            finally
            {
                _command.Dispose();
            }
        }

        public string DinamicSearch(string columns, string table, string condition)
        {
            try
            {
                _command = new SqlCommand();
                _command.CommandTimeout = 5000;
                // The pieces are joined as given, so condition must carry its own keyword: for
                // example, columns "Nome", table "Unidade" and condition "where Id = 3" give
                // "Select Nome from Unidade  where Id = 3".
                _command.CommandText = "Select " + columns + " from " + table + "  " + condition;
                _command.Connection = _dbConnection;
                DataTable dtFirstValue = new DataTable();
                string firstValue = "";
                using (SqlDataReader reader = _command.ExecuteReader())
                {
                    dtFirstValue.Load(reader);
                }
                // Each row overwrites the value, so the result is the first column of the last
                // row; no rows leave "", and a DBNull cell also gives "".
                foreach (DataRow dr in dtFirstValue.Rows)
                {
                    firstValue = dr[0].ToString();
                }
                

                return firstValue;
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao buscar os dados da tabela " + table + "! \n\r" + ex.Message) { Source = ex.Source };
            }
            finally
            {
                _command.Dispose();
            }
        }

        public void DinamicUpdate(string columnName, string value, string table, string condition)
        {
            try
            {
                _command = new SqlCommand();
                _command.CommandTimeout = 5000;
                _command.Connection = _dbConnection;
                // Only the new value is a parameter; table, column and condition are pasted in as
                // given.
                _command.CommandText = "Update " + table + " set " + columnName + " = @value " + condition;
                _command.Parameters.AddWithValue("@value", value);
                _command.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw new Exception("Ocorreu um erro ao atualizar a coluna " + columnName + " da tabela " + table + "! \n\r" + ex.Message) { Source = ex.Source };
            }
            finally
            {
                _command.Dispose();
            }
        }

    }
}
