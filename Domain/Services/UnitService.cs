/*
 * Supplies the query listing every unit code in ascending order.
 */
namespace Inside.TrocaUnidade.Domain.Services
{
    public class UnitService
    {
        public string UnitQuery() => "Select CodUnidade from Unidades Order By CodUnidade";
    }
}
