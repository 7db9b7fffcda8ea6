/*
 * Lists existing unit codes and checks that a proposed new code is not yet in use. Both methods
 * use one repository opened in the constructor. GetUnits turns each CodUnidade row into an int,
 * and ValidateUnit reports problems only by throwing.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Inside.TrocaUnidade.Domain.Entities;
using Inside.TrocaUnidade.Domain.Services;
using Inside.TrocaUnidade.Infra.ConnectionPool;
using Inside.TrocaUnidade.Infra.Repository;
using Inside.TrocaUnidade.Shared.Utils;

namespace Inside.TrocaUnidade.Application.Controller
{
    public class UnitController
    {
        private SqlServer _dbConnection;

        private DatabaseRepository _dbRepository;

        private UnitService _unitService = new UnitService();

        public UnitController(SqlServer dbConnection)
        { 
            _dbConnection = dbConnection;
            // The connection opens when the controller is built, not on each call.
            _dbRepository = new DatabaseRepository(_dbConnection.OpenConnection());
        }

        public List<Unit> GetUnits()
        {
            List<Unit> listUnidades = new List<Unit>();
            foreach (System.Data.DataRow _unidade in _dbRepository.RunCommand(CommandCreator.GetCommand(_unitService.UnitQuery())).Rows)
            {
                Unit unidade = new Unit();
                // int.Parse throws FormatException for text that is not an integer; "12" becomes
                // 12.
                unidade.CodUnidade = int.Parse(_unidade["CodUnidade"].ToString());
                listUnidades.Add(unidade);
            }

            if (!listUnidades.Equals(null))
            {
                return listUnidades;
            }
            return new List<Unit>();
        }

        /// <summary>
        /// Returns normally when the code is free. It throws ArgumentNullException for null or
        /// empty input, and DuplicateNameException when the search returns anything but an empty
        /// string.
        /// </summary>
        public void ValidateUnit(string newCod)
        {            
            if(!string.IsNullOrEmpty(newCod))
            {
                // Quotes are doubled so a code such as A'1 stays inside the SQL literal.
                if (!_dbRepository.DinamicSearch("CodUnidade", "Unidades", "Where CodUnidade = '" + newCod.Replace("'", "''") + "'").Equals(""))
                {
                    throw new DuplicateNameException("Unidade já utilizada na base! \r\n" +
                                                     "Informe uma unidade não existente!");
                }
            }
            else
            {
                throw new ArgumentNullException(nameof(newCod), "É necessário informar o código da nova Unidade!");
            }              
        }
    }
}
