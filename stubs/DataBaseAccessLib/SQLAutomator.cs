// Stand-in for DataBaseAccessLib.SQLAutomator of the outside DataBaseAccessLib library, which
// can't be had here: PedidoData builds one in CreateSA, and nothing calls it further.
namespace DataBaseAccessLib
{
    /// <summary>
    /// Maps an object to a table and its key column.
    /// </summary>
    public class SQLAutomator
    {
        public SQLAutomator(object source, string table, string key, object fields, object condition)
        {
        }
    }
}
