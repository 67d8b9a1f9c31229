using System;

namespace SELREVIK
{
    /// <summary>
    /// Invoice for a partial order, with the invoice document as XML text.
    /// </summary>
    [Serializable]
    public class IntegraTornetorFaturarPedido:IntegraTornetorEntity
    {
        public String pedidoParcialId { get; set; }
        public String NF_XML { get; set; }
    }

    /// <summary>
    /// Reservation invoice; unlike IntegraTornetorFaturarPedido it carries no pedidoParcialId, only
    /// the XML.
    /// </summary>
    [Serializable]
    public class IntegraTornetorFaturarPedidoReserva : IntegraTornetorEntity
    {
       public string NF_XML { get; set; }
    }

}
