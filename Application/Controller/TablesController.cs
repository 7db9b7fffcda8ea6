/*
 * Finds every table column that holds the old unit code and rewrites it to the new one. GetTables
 * runs the column query from TablesService, then issues one count query per column and keeps the
 * table/column pairs whose count text is not "0". UpdateTables takes that list, disables
 * constraints, updates each pair, advances the progress form, then runs two cleanup commands bound
 * to the ticket number and the new code. Both methods share the repository opened in the
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Inside.TrocaUnidade.Domain.Entities;
using Inside.TrocaUnidade.Domain.Services;
using Inside.TrocaUnidade.Infra.ConnectionPool;
using Inside.TrocaUnidade.Infra.Repository;
using Inside.TrocaUnidade.Shared.Utils;
using Inside.TrocaUnidade.Application.Views;

namespace Inside.TrocaUnidade.Application.Controller
{
    public class TablesController
    {
        private readonly SqlServer _dbConnection;
        private readonly DatabaseRepository _dbRepository;
        private readonly TablesService _tablesService = new TablesService();
        private readonly string _oldUnitCode;
        private readonly string _newUnitCode;
        public TablesController(SqlServer dbConnection, string oldUnitCode, string newUnitCode)
        {
            _dbConnection = dbConnection;
            // The connection is opened once here and reused by both methods, so every query runs
            // on this same repository.
            _dbRepository = new DatabaseRepository(_dbConnection.OpenConnection());
            _oldUnitCode = oldUnitCode;
            _newUnitCode = newUnitCode;
        }
        public List<Tables> GetTables()
        {
            List<Tables> listTables = new List<Tables>();
            //Consulta as Colunas do banco
            foreach (System.Data.DataRow _item in _dbRepository.RunCommand(CommandCreator.GetCommand(_tablesService.GetColumns())).Rows)
            {
                //Coloca as tabelas e colunas que possuirem o código informado
                Tables tables = new Tables();
                //Verifica se existe dados ao quais o campo corresponde ao código OLD
                if (!_dbRepository.DinamicSearch("Count(1) ", _item["Table_Name"].ToString(), "Where Cast(" + _item["Column_Name"] + " as Varchar(Max)) = '" + (_oldUnitCode ?? string.Empty).Replace("'", "''") + "'").Equals("0"))
                {
                    // Reached only when the count text differs from "0". The cast to varchar(max)
                    // lets a column of any type be compared with the code, and single quotes are
                    // doubled, so O'1 becomes O''1 inside the literal.
                    tables.ColumnName = _item["Column_Name"].ToString();
                    tables.TableName = _item["Table_Name"].ToString();
                    listTables.Add(tables);
                }
            }


            if (!listTables.Equals(null))
            {
                return listTables;
            }
            return new List<Tables>();
        }

        /// <summary>
        /// Expects the pairs returned by GetTables. The form advances one step per pair, so three
        /// pairs add 3 before EndProgress is called.
        /// </summary>
        public void UpdateTables(List<Tables> tables, FrmProgress frmProgress, string ticketNumber)
        {
            try
            {
                // Constraints are off before any row changes, so the updates below run while they
                // are disabled.
                _dbRepository.PersistData(CommandCreator.GetCommand(_tablesService.DisableConstraints()));
                foreach (Tables _item in tables)
                {
                    // Unlike the search, this filter compares the column directly, without the
                    // varchar cast.
                    _dbRepository.DinamicUpdate(_item.ColumnName, _newUnitCode, _item.TableName, "Where " + _item.ColumnName + " = '" + (_oldUnitCode ?? string.Empty).Replace("'", "''") + "'");
                    frmProgress.AddProgress(1);
                }
                
                // Cleanup runs only after every update has succeeded; the ticket number is bound
                // as @Chamado.
                SqlCommand removeEntities = CommandCreator.GetCommand(_tablesService.RemoveDuplicatedEntities());
                removeEntities.Parameters.AddWithValue("@Chamado", ticketNumber);
                _dbRepository.PersistData(removeEntities);
                SqlCommand removeLiberacao = CommandCreator.GetCommand(_tablesService.RemoveLiberacao());
                removeLiberacao.Parameters.AddWithValue("@CodUnidade", _newUnitCode);
                _dbRepository.PersistData(removeLiberacao);

                frmProgress.EndProgress();
            }
            catch (Exception ex)
            {
                // Keeps the inner message text and Source but does not attach the caught exception
                // as InnerException.
                throw new Exception("Ocorreu um erro ao atualizar os dados no banco! \n\r" + ex.Message) { Source = ex.Source };
            }
            finally
            {
                // Runs after success or failure, so constraints are re-enabled either way; if this
                // call throws, its exception replaces any earlier one.
                _dbRepository.PersistData(CommandCreator.GetCommand(_tablesService.EnableConstraints()));
            }
        }
    }
}
