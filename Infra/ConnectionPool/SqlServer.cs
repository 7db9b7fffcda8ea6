/*
 * Builds a SQL Server connection from four required settings and keeps one shared SqlConnection.
 * The constructor rejects null or empty values. TestConnection creates the connection from a
 * SqlConnectionStringBuilder and opens it through OpenConnection, so it must run before
 * OpenConnection or CloseConnection, which both act on that stored connection.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace Inside.TrocaUnidade.Infra.ConnectionPool
{
    public class SqlServer
    {
        private readonly string _dbInstance;
        private readonly string _dbName;
        private readonly string _dbUsername;
        private readonly string _dbPassword;
        /// <summary>
        /// Null until TestConnection runs; each TestConnection call replaces it with a new
        /// connection object.
        /// </summary>
        private SqlConnection _sqlCon;


        public SqlServer(string dbInstance, string dbName, string dbUsername, string dbPassword)
        {
            // Arguments are checked in order, so the first missing value decides which message the
            // exception carries.
            this._dbInstance = (string.IsNullOrEmpty(dbInstance) ? throw new ArgumentNullException("É necessário preencher o caminho do banco de dados!") : dbInstance);
            this._dbName = (string.IsNullOrEmpty(dbName) ? throw new ArgumentNullException("É necessário preencher o nome do banco de dados!") : dbName);
            this._dbUsername = (string.IsNullOrEmpty(dbUsername) ? throw new ArgumentNullException("É necessário preencher o usuário do banco de dados!") : dbUsername);
            this._dbPassword = (string.IsNullOrEmpty(dbPassword) ? throw new ArgumentNullException("É necessário preencher a senha do banco de dados!") : dbPassword);
        }


        public bool TestConnection()
        {
            try
            {
                _sqlCon = new SqlConnection();
                _sqlCon.ConnectionString = this.GetConnectionBuilder().ToString();

                OpenConnection();


                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed open, is rethrown as a plain Exception with the
                // original message appended and its Source kept.
                throw new Exception("Ocorreu um erro ao abrir a conexão: " + ex.Message) { Source = ex.Source };
            }
        }

        private SqlConnectionStringBuilder GetConnectionBuilder()
        {
            return new SqlConnectionStringBuilder()
            {
                DataSource = _dbInstance,
                InitialCatalog = _dbName,
                UserID = _dbUsername,
                Password = _dbPassword,
                PersistSecurityInfo = true
            };
        }

        public SqlConnection OpenConnection()
        {
            // Opening an already open connection throws InvalidOperationException, so it is closed
            // first and then reopened.
            if (this._sqlCon.State == ConnectionState.Open)
                this._sqlCon.Close();
            this._sqlCon.Open();

            return this._sqlCon;
        }


        public void CloseConnection()
        {
            this._sqlCon.Close();
        }

    }

}
