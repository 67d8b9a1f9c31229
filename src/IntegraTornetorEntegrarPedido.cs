/*
 * Serializable message that adds pedidoParcialId, data_recebimento and recebido_por, all plain
 * strings, to the inherited status fields.
 */
using System; 

namespace SELREVIK
{
    [Serializable]
   public class IntegraTornetorEntegrarPedido:IntegraTornetorEntity
    {
       public String pedidoParcialId { get; set; }
       public String data_recebimento { get; set; }
       public String recebido_por { get; set; }

    }
}
