// Stand-in for JALLENIX.DATAENTITIES.Entidades.PedidoItem of the outside entities library, which
// can't be had here: the one member that PedidoItemData and its callers use.
using System;

namespace JALLENIX.DATAENTITIES.Entidades
{
    /// <summary>
    /// An item of an order.
    /// </summary>
    [Serializable]
    public class PedidoItem
    {
        /// <summary>The order the item belongs to.</summary>
        public int pedidoId { get; set; }
    }
}
