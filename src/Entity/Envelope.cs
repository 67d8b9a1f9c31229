/*
 * Maps the SOAP reply of the order fetch onto a tree of classes for XmlSerializer. Envelope leads
 * through Body, the response and its return element to a status, a message and a list of orders.
 * Each order holds its client, its delivery and billing addresses and a list of items. Element
 * names are matched exactly, case included, and without any namespace, so every class depends on
 * the stripping done before deserialization. Elements missing from the XML leave their properties
 * null, apart from the two lists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SELREVIK.Entity
{
    /// <summary>
    /// The pegarPedidos answer of the web service, once PegarPedidos has stripped its namespaces
    /// and prefixes.
    /// </summary>
    [XmlRoot("Envelope")]
    public class Envelope
    {
        [XmlElement("Body")]
        public Body Body { get; set; }
    }

    public class Body
    {
        [XmlElement("pegarPedidosResponse")]
        public PegarPedidosResponse PegarPedidosResponse { get; set; }
    }

    public class PegarPedidosResponse
    {
        [XmlElement("return")]
        public Return Return { get; set; }
    }

    public class Return
    {
        [XmlElement("status")]
        public String Status { get; set; }
        [XmlElement("message")]
        public String Message { get; set; }
        [XmlElement("pedidos")]
        public Pedidos Pedidos { get; set; }
    }

    public class Pedidos
    {
        /// <summary>
        /// XmlElement on a list takes each item child of pedidos directly, with no wrapper element;
        /// the initializer keeps the list empty rather than null when an answer carries no orders.
        /// </summary>
        [XmlElement("item")]
        public List<Pedido> Item { get; set; } = new List<Pedido>();
    }

    /// <summary>
    /// Every order field, dates and amounts included, stays the text the service sent, so nothing
    /// here parses or validates it.
    /// </summary>
    public class Pedido
    {
        [XmlElement("cod_pedido")]
        public String Cod_pedido { get; set; }
        [XmlElement("pedido_parcial")]
        public String Pedido_parcial { get; set; }
        [XmlElement("pedido_compra_numero")]
        public String Pedido_compra_numero { get; set; }
        [XmlElement("data_hora_finalizacao")]
        public String Data_hora_finalizacao { get; set; }
        [XmlElement("forma_pagamento")]
        public String Forma_pagamento { get; set; }
        [XmlElement("condicao_pagamento")]
        public String Condicao_pagamento { get; set; }
        [XmlElement("valor_desconto")]
        public String Valor_desconto { get; set; }
        [XmlElement("cliente")]
        public Cliente Cliente { get; set; }
        [XmlElement("endereco")]
        public Endereco Endereco { get; set; }
        [XmlElement("itens")]
        public Itens Itens { get; set; }
    }

    public class Cliente
    {
        [XmlElement("id")]
        public String Id { get; set; }
        [XmlElement("nome")]
        public String Nome { get; set; }
        [XmlElement("email")]
        public String Email { get; set; }
        [XmlElement("cpf_cnpj")]
        public String Cpf_cnpj { get; set; }
        [XmlElement("rg_ie")]
        public String Rg_ie { get; set; }
    }

    /// <summary>
    /// Entrega and Faturamento share one address shape; either may be null when the answer omits
    /// it.
    /// </summary>
    public class Endereco
    {
        [XmlElement("entrega")]
        public EnderecoDetalhe Entrega { get; set; }
        [XmlElement("faturamento")]
        public EnderecoDetalhe Faturamento { get; set; }
    }

    public class EnderecoDetalhe
    {
        [XmlElement("responsavel")]
        public String Responsavel { get; set; }
        [XmlElement("telefone1")]
        public String Telefone1 { get; set; }
        [XmlElement("telefone2")]
        public String Telefone2 { get; set; }
        [XmlElement("cep")]
        public String Cep { get; set; }
        [XmlElement("logradouro")]
        public String Logradouro { get; set; }
        [XmlElement("numero")]
        public String Numero { get; set; }
        [XmlElement("complemento")]
        public String Complemento { get; set; }
        [XmlElement("bairro")]
        public String Bairro { get; set; }
        [XmlElement("cidade")]
        public String Cidade { get; set; }
        [XmlElement("estado")]
        public String Estado { get; set; }
    }

    public class Itens
    {
        [XmlElement("item")]
        public List<Item> Item { get; set; } = new List<Item>();
    }

    public class Item
    {
        [XmlElement("ean")]
        public String Ean { get; set; }
        [XmlElement("sku")]
        public String Sku { get; set; }
        [XmlElement("nome")]
        public String Nome { get; set; }
        /// <summary>
        /// Unlike the order fields, item numbers are parsed. An absent element leaves null, but
        /// present text must be an XML number with a dot as decimal separator, and empty text makes
        /// deserialization fail.
        /// </summary>
        [XmlElement("quantidade")]
        public float? Quantidade { get; set; }
        [XmlElement("valor_unitario")]
        public float? Valor_unitario { get; set; }
        [XmlElement("valor_total")]
        public float? Valor_total { get; set; }
    }
}
