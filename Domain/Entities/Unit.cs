/*
 * Holds one unit's numeric code read from Unidades.
 */
namespace Inside.TrocaUnidade.Domain.Entities
{
    public class Unit
    {
        public int CodUnidade { get; set; }
    }
}
