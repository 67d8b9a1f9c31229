/*
 * Serializable message that holds a web service Pedidos object and a list of PedidoData next to
 * the inherited status fields.
 */
using System;
using System.Collections.Generic;

namespace SELREVIK
{
    [Serializable]
    public class IntegraTornetorPegarPedidos:IntegraTornetorEntity
    {
       public SELREVIK.TornetorWebService.Pedidos Pedidos { get; set;}
       public List<PedidoData> ListPedidos { get; set; }
    }
}
