/*
 * Runs each test against a freshly started python3 server process loaded from Exemplo.sql, driving
 * the controllers and connection code end to end. The constructor starts the process and Dispose
 * kills it, so every test starts from the same data. Assertions pin unit listing, validation,
 * column discovery, the swap's effects and how errors are wrapped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Inside.TrocaUnidade.Application.Controller;
using Inside.TrocaUnidade.Application.Views;
using Inside.TrocaUnidade.Domain.Entities;
using Inside.TrocaUnidade.Infra.ConnectionPool;
using Inside.TrocaUnidade.Infra.Repository;
using Inside.TrocaUnidade.Shared.Utils;
using Xunit;

namespace Inside.TrocaUnidade.Tests
{
    // Cada teste recebe o seu próprio substituto do SQL Server (stubs/), com os dados de Exemplo.sql
    public class TrocaUnidadeTests : IDisposable
    {
        private readonly Process _standIn;
        private readonly string _server;

        public TrocaUnidadeTests()
        {
            // The stubs folder sits four levels above the test binaries directory.
            string stubs = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "stubs");
            _standIn = Process.Start(new ProcessStartInfo("python3", "sqlserver.py Exemplo.sql 0") { WorkingDirectory = stubs, UseShellExecute = false, RedirectStandardOutput = true });
            // ReadLine blocks until the process prints its first line; only the text before its
            // first space is kept as the server address.
            _server = _standIn.StandardOutput.ReadLine().Split(' ')[0];
        }

        public void Dispose()
        {
            _standIn.Kill();
        }

        private SqlServer Connect(string database = "Exemplo")
        {
            // TestConnection runs here so a test fails at once when the server or database cannot
            // be reached.
            SqlServer sqlServer = new SqlServer(_server, database, "sa", "senha");
            sqlServer.TestConnection();
            return sqlServer;
        }

        private static string Rows(SqlServer sqlServer, string query)
        {
            DataTable table = new DatabaseRepository(sqlServer.OpenConnection()).RunCommand(CommandCreator.GetCommand(query));
            // Columns are joined with ":" and rows with ";", so rows (1,10) and (3,2) become
            // "1:10;3:2".
            return string.Join(";", table.Rows.Cast<DataRow>().Select(row => string.Join(":", row.ItemArray)));
        }

        [Fact]
        public void ConnectsAndListsTheUnits()
        {
            Assert.Equal(new[] { 1, 2, 3 }, new UnitController(Connect()).GetUnits().Select(unit => unit.CodUnidade));
        }

        [Fact]
        public void NewUnitMustBeGivenAndFree()
        {
            UnitController unitController = new UnitController(Connect());
            unitController.ValidateUnit("10");
            // Code 10 passes, while an empty code and the existing code 2 throw different
            // exception types.
            Assert.Contains("nova Unidade", Assert.Throws<ArgumentNullException>(() => unitController.ValidateUnit("")).Message);
            Assert.StartsWith("Unidade já utilizada", Assert.Throws<DuplicateNameException>(() => unitController.ValidateUnit("2")).Message);
        }

        [Fact]
        public void FindsOnlyTheColumnsHoldingTheOldCode()
        {
            List<Tables> tables = new TablesController(Connect(), "3", "10").GetTables();
            // Only Unidades.CodUnidade comes back for old code 3, not every column whose name
            // contains Unidade.
            Assert.Equal(new[] { "Unidades.CodUnidade" }, tables.Select(table => table.TableName + "." + table.ColumnName));
        }

        [Fact]
        public void SwapsTheUnitAndRemovesTheTicketsLeftovers()
        {
            SqlServer sqlServer = Connect();
            TablesController tablesController = new TablesController(sqlServer, "1", "10");
            List<Tables> tables = tablesController.GetTables();
            // Swapping 1 for 10 under ticket 100 touches three columns, leaves Liberacao with only
            // code 2 and moves entity 1 to unit 10.
            tablesController.UpdateTables(tables, new FrmProgress(tables.Count), "100");

            Assert.Equal(3, tables.Count);
            Assert.Equal(new[] { 2, 3, 10 }, new UnitController(sqlServer).GetUnits().Select(unit => unit.CodUnidade));
            Assert.Equal("2", Rows(sqlServer, "Select CodUnidade From Liberacao"));
            Assert.Equal("1:10;3:2", Rows(sqlServer, "Select CodEntidade, CodUnidade From Entidades Order By CodEntidade"));

            // O novo código vai como valor, não como parte do comando
            tablesController = new TablesController(sqlServer, "3", "x");
            // An empty ticket is accepted, and code 3 ends up replaced by x.
            tablesController.UpdateTables(tablesController.GetTables(), new FrmProgress(1), "");
            Assert.Equal("2;10;x", Rows(sqlServer, "Select CodUnidade From Unidades Order By CodUnidade"));
        }

        [Fact]
        public void ConnectionErrorsCarryTheProgramsMessage()
        {
            // An empty database name is rejected in the constructor itself, while the unknown
            // database Outro only fails at TestConnection.
            Assert.Contains("nome do banco de dados", Assert.Throws<ArgumentNullException>(() => new SqlServer(_server, "", "sa", "senha")).Message);
            Exception ex = Assert.Throws<Exception>(() => Connect("Outro"));
            Assert.StartsWith("Ocorreu um erro ao abrir a conexão: ", ex.Message);
            Assert.Contains("\"Outro\"", ex.Message);
        }

        [Fact]
        public void FailingStatementComesBackWrapped()
        {
            TablesController tablesController = new TablesController(Connect(), "1", "2");
            // Swapping 1 for the existing code 2 breaks a unique constraint; the message nests the
            // general error, the failing table and column, and the database's own text.
            Exception ex = Assert.Throws<Exception>(() => tablesController.UpdateTables(tablesController.GetTables(), new FrmProgress(3), "100"));
            Assert.StartsWith("Ocorreu um erro ao atualizar os dados no banco!", ex.Message);
            Assert.Contains("Ocorreu um erro ao atualizar a coluna CodUnidade da tabela Unidades!", ex.Message);
            Assert.Contains("UNIQUE constraint failed", ex.Message);
        }
    }
}
