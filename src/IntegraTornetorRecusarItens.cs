/*
 * Serializable message that adds an integer id_pedido_parcial, a codigo_ean string and a motivo
 * string to the inherited fields.
 */
using System;

namespace SELREVIK
{
    [Serializable]
    public class IntegraTornetorRecusarItens:IntegraTornetorEntity
    {
       public int id_pedido_parcial { get; set; }
       public String codigo_ean { get; set; }
       public String motivo { get; set; }
    }
}
