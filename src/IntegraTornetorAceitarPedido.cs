/*
 * Serializable message that adds four string fields around a partial order id to the status,
 * message and Token it inherits.
 */
using System;

namespace SELREVIK
{
   [Serializable]
    public class IntegraTornetorAceitarPedido:IntegraTornetorEntity
    {
       public String pedidoParcialId { get; set; }
       public String Aceite { get; set; }
       public String NumeroPedidoDistribuidor { get; set; }
       public String Motivo { get; set; }
    }
}
