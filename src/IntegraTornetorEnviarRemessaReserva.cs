/*
 * Serializable message that adds a bool flag, an integer id, an XML text field and a reason string
 * to the inherited status fields.
 */
using System;

namespace SELREVIK
{
    [Serializable]
    public class IntegraTornetorEnviarRemessaReserva:IntegraTornetorEntity
    {
       public bool flag_aceitar_reserva { get; set; }
       public int Id_pedido_reserva { get; set; }
       public string nf_xml { get; set; }
       public string motivo_recusa { get; set; }
    }
}
