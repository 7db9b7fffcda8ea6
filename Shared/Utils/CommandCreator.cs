/*
 * Wraps SQL text in a bare SqlCommand.
 */
using System.Data.SqlClient;

namespace Inside.TrocaUnidade.Shared.Utils
{
    public class CommandCreator
    {        
        /// <summary>
        /// Assign Connection before executing.
        /// </summary>
        public static SqlCommand GetCommand(string command) => new SqlCommand { CommandText = command };
    }
}
