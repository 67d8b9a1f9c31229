/*
 * Represents one order item received for the Tornetor integration and moves it to and from the
 * ksPedidoItemTornetor table. IncluirTornetor writes the item through a command the caller
 * supplies, so the caller owns the connection and any transaction. ListaritensPedido and
 * RecusarItem each open and close their own DataBaseAccess connection. All three methods key rows
 * by pedidoId, inherited from PedidoItem, and RecusarItem also keys them by Ean. Every failure is
 * rethrown to the caller.
 */
using JALLENIX.DATAENTITIES.Entidades;
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using DataBaseAccessLib;

namespace SELREVIK
{
    [Serializable]
   
	public class PedidoItemData : PedidoItem
	{
        public string Ean { get; set; }
        public string Sku { get; set; }
        public string Nome { get; set; }
        public string Lote { get; set; }
        public float? Quantidade { get; set; }
        public float? Valor_unitario { get; set; }
        public float? Valor_total { get; set; }
        /// <summary>
        /// Set by callers before RecusarItem runs; IncluirTornetor does not write these two
        /// columns.
        /// </summary>
        public bool recusado { get; set; }
        public string motivoRecusa { get; set; }

        /// <summary>
        /// Inserts this item as a row linked to pedidoId, leaving recusado and motivoRecusa out,
        /// and runs on whatever connection and transaction _comm already has.
        /// </summary>
        public void IncluirTornetor(SqlCommand _comm)
        {
            try
            {
                _comm.CommandText = @"                               
                       
                    INSERT INTO [dbo].[ksPedidoItemTornetor]
                               ([pedidoId]
                               ,[ean]
                               ,[sku]
                               ,[nome]
                               ,[quantidade]
                               ,[valor_unitario]
                               ,[valor_total]
                               ,[lote])
                         VALUES
                               (@pedidoId
                               ,@ean
                               ,@sku
                               ,@nome
                               ,@quantidade
                               ,@valor_unitario
                               ,@valor_total
                               ,@lote)";
                // Clearing first lets the same command be reused for each item of an order;
                // without it, parameters from a previous call would remain on the command.
                _comm.Parameters.Clear();
                _comm.Parameters.AddWithValue("@pedidoId", pedidoId).DbType = System.Data.DbType.Int32;
                _comm.Parameters.AddWithValue("@ean", Util.GetDataValue(Ean)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@sku", Util.GetDataValue(Sku)).DbType = System.Data.DbType.String;
                _comm.Parameters.AddWithValue("@nome", Util.GetDataValue(Nome)).DbType = System.Data.DbType.String;
                // The nullable float values pass through Util.GetDataValue and are sent as Double
                // parameters.
                _comm.Parameters.AddWithValue("@quantidade", Util.GetDataValue(Quantidade)).DbType = System.Data.DbType.Double;
                _comm.Parameters.AddWithValue("@valor_unitario", Util.GetDataValue(Valor_unitario)).DbType = System.Data.DbType.Double;
                _comm.Parameters.AddWithValue("@valor_total", Util.GetDataValue(Valor_total)).DbType = System.Data.DbType.Double;
                _comm.Parameters.AddWithValue("@lote", Util.GetDataValue(Lote)).DbType = System.Data.DbType.String;
                _comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

        /// <summary>
        /// Returns the Tornetor item rows joined with the item, unit, commercial family, material
        /// family and manufacturer tables as a new DataTable.
        /// </summary>
        public DataTable ListaritensPedido()
        {
            DataBaseAccess _dataAccessLib = new DataBaseAccess();
            try
            {
                if (!_dataAccessLib.open())
                    throw new Exception(_dataAccessLib.LastMessage);
                // When pedidoId is positive the placeholder becomes a filter, e.g. pedidoId 15
                // gives WHERE 1 =1 AND pedI.pedidoId = @pedidoId; at 0 or below it stays empty and
                // rows of every order come back. The inner join drops items whose ean matches no
                // KsItem.itemInfComplementar, and a null recusado is read as 0.
                string sql = String.Format(@"
                                            SELECT I.itemId,
                                            I.itemDescricao,
                                             pedI.ean,
											pedI.lote,
											pedI.nome,
											pedI.pedidoId,
											pedI.quantidade,
											pedI.sku,
											pedI.valor_total,
											pedI.valor_unitario,
										    ISNULL(pedI.recusado, 0) as recusado,
                                            UM.unidadeMedidaSigla, 
                                            FCM.familiaComercialDescricao, 
                                            I.itemControlado, 
                                            I.codidentific, 
                                            I.itemInfComplementar,
                                            'true' AS gravado, 
                                            'true' AS informado, 
                                            FMT.familiaMaterialId,
                                            FBT.fabricanteId,
                                            ISNULL(I.itemConv118,0) AS itemConv118,
                                            ISNULL(I.itemIsentoIcms,0) AS itemIsentoIcms
                                            from ksPedidoItemTornetor pedI WITH (NOLOCK)
                                            inner join KsItem I on (I.itemInfComplementar  =pedI.ean)
                                            INNER JOIN ksUnidadeMedida UM WITH (NOLOCK) on (UM.unidadeMedidaId = I.UnidadeMedidaId)
                                            INNER JOIN KsFamiliaComercial FCM WITH (NOLOCK) ON FCM.familiaComercialId = I.familiaComercialId                                            
                                            INNER JOIN ksFamiliaMaterial FMT WITH (NOLOCK) ON FMT.familiaMaterialId = I.familiaMaterialId 
                                            INNER JOIN ksFabricante FBT  WITH (NOLOCK) ON FBT.fabricanteId = I.fabricanteId 
                                            LEFT JOIN ksItemIsentoFrete AS IIF WITH (NOLOCK) ON	(IIF.itemId	=	I.itemid) WHERE 1 =1  {0}"
                                             , (pedidoId > 0 ? "AND pedI.pedidoId = @pedidoId" : string.Empty));
                             
                // The query text uses @pedidoId, but no parameter is added here; instead this
                // object is handed to getDataTable, and the table is returned before finally
                // closes the connection.
                DataTable ittemPedido = _dataAccessLib.getDataTable(sql, this);
                return ittemPedido;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                _dataAccessLib.close();
            }
        }

        /// <summary>
        /// Marks the item of pedidoId and Ean as refused with the reason held in recusado and
        /// motivoRecusa. Returns true, or throws when the database cannot be opened or the update fails.
        /// </summary>
        public Boolean RecusarItem()
        {
            DataBaseAccess _dataAccessLib = new DataBaseAccess();
            try
            {
                // A failed open is raised as an exception carrying LastMessage, so callers never
                // receive a false return.
                if (!_dataAccessLib.open())
                    throw new Exception(_dataAccessLib.LastMessage);

                string sql = @"
                    UPDATE ksPedidoItemTornetor
                       SET
                          recusado= @recusado,
                          motivoRecusa=@motivoRecusa
                     WHERE  pedidoId =@pedidoId AND ean =@Ean";

                // @recusado, @motivoRecusa, @pedidoId and @Ean are not bound here; this object is
                // passed to executeNonQuery with the text, and a false result becomes an exception
                // carrying LastMessage.
                if (!_dataAccessLib.executeNonQuery(sql, this))
                    throw new Exception(_dataAccessLib.LastMessage);

                return true;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closing in finally releases the connection whether the update succeeds or
                // throws.
                _dataAccessLib.close();
            }
        }
    }
}
