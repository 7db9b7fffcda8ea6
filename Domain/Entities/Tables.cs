/*
 * Holds one table and column pair found for a swap.
 */
namespace Inside.TrocaUnidade.Domain.Entities
{
    public class Tables
    {
        public string TableName { get; set; }

        public string ColumnName { get; set; }
    }
}
