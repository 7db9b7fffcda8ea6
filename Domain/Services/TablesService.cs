/*
 * Supplies SQL text for a swap: columns whose names contain Unidade, switching constraint checks
 * off and on for every table, and deleting Entidades rows by ticket and Liberacao rows by unit.
 */
namespace Inside.TrocaUnidade.Domain.Services
{
    public class TablesService
    {
        public string GetColumns() => "Select Table_Name, Column_Name from INFORMATION_SCHEMA.COLUMNS Where Column_Name like '%Unidade%'";

        public string DisableConstraints() => "Exec sp_MSforeachtable 'Alter Table ? NoCheck Constraint All'";

        public string EnableConstraints() => "Exec sp_MSforeachtable 'Alter Table ? Check Constraint All'";

        public string RemoveDuplicatedEntities() => "Delete from Entidades Where Chamado = @Chamado";

        public string RemoveLiberacao() => "Delete from Liberacao Where CodUnidade = @CodUnidade";
    }
}
