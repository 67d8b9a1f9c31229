// Stand-in for the order web service, which can't be had here: the operations of the service,
// with their state, in the rpc/encoded answers that IntegraTornetor reads.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace TornetorService
{
    public class OrderService
    {
        private static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        private static readonly XNamespace Service = "urn:TornetorWebservice";
        private static readonly TimeSpan TokenLife = TimeSpan.FromHours(1);

        private readonly string user;
        private readonly string password;
        private readonly List<XElement> orders;
        private readonly Dictionary<string, DateTime> tokens = new Dictionary<string, DateTime>();
        private readonly HashSet<string> answered = new HashSet<string>();

        public OrderService(string user, string password, XElement pedidos)
        {
            this.user = user;
            this.password = password;
            orders = pedidos.Elements("item").ToList();
        }

        /// <summary>
        /// The answer to one posted envelope, with its HTTP status code.
        /// </summary>
        public string Answer(string request, out int code)
        {
            XElement operation;
            try
            {
                XElement envelope = XDocument.Parse(request).Root;
                XElement body = envelope.Name == Soap + "Envelope" ? envelope.Element(Soap + "Body") : null;
                operation = body == null ? null : body.Elements().FirstOrDefault();
            }
            catch (XmlException ex)
            {
                return Fault("SOAP-ENV:Client", "Invalid envelope: " + ex.Message, out code);
            }
            if (operation == null)
                return Fault("SOAP-ENV:Client", "The request is no SOAP envelope", out code);

            Func<string, string> value = name =>
            {
                XElement element = operation.Elements().FirstOrDefault(e => e.Name.LocalName == name);
                return element == null ? "" : element.Value;
            };
            string name = operation.Name.LocalName;
            code = 200;

            if (name == "login")
                return Login(value("usuario"), value("senha"));

            DateTime validade;
            if (!tokens.TryGetValue(value("token"), out validade) || validade < DateTime.Now)
                return Refuse(name, "Token invalido ou expirado");

            switch (name)
            {
                case "pegarPedidos":
                    return Response(name, "OK", "",
                        new XElement("pedidos", orders.Where(o => !answered.Contains((string)o.Element("pedido_parcial")))));
                case "aceitarPedido":
                    return AceitarPedido(value("id_pedido_parcial"), value("aceite"), value("num_pedido_distribuidora"), value("motivo"));
                case "recusarItens":
                    return RecusarItens(value("id_pedido_parcial"), value("codigo_ean"), value("motivo"));
                case "informarEstoque":
                    return Record(name, "Estoque do CNPJ " + value("cnpj") + ": " + value("itens"));
                case "faturarPedido":
                    if (Order(value("id_pedido_parcial")) == null)
                        return Refuse(name, "Pedido " + value("id_pedido_parcial") + " nao encontrado");
                    try
                    {
                        XDocument.Parse(value("nf_xml"));
                    }
                    catch (XmlException ex)
                    {
                        return Fault("SOAP-ENV:Client", "Invalid nf_xml: " + ex.Message, out code);
                    }
                    return Record(name, "Pedido " + value("id_pedido_parcial") + " faturado: " + value("nf_xml"));
                case "faturarReserva":
                    return Record(name, "Reserva faturada: " + value("nf_xml"));
                case "entregarPedido":
                    return Order(value("id_pedido_parcial")) == null
                        ? Refuse(name, "Pedido " + value("id_pedido_parcial") + " nao encontrado")
                        : Record(name, "Pedido " + value("id_pedido_parcial") + " entregue em " + value("data_recebimento") + " a " + value("recebido_por"));
                case "enviarRemessaReserva":
                    return EnviarRemessaReserva(value("id_pedido_reserva"), value("flag_aceita_reserva"), value("nf_xml"), value("motivo_recusa"));
                default:
                    return Fault("SOAP-ENV:Client", "Unknown operation " + name, out code);
            }
        }

        private string Login(string usuario, string senha)
        {
            if (usuario != user || senha != password)
                return Refuse("login", "Usuario ou senha invalidos");

            string token = Guid.NewGuid().ToString("N");
            DateTime validade = DateTime.Now.Add(TokenLife);
            tokens[token] = validade;
            Console.WriteLine("login: " + usuario);
            return Response("login", "OK", "",
                new XElement("token", token),
                new XElement("validade", validade.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture)));
        }

        private string AceitarPedido(string pedidoParcial, string aceite, string numeroDistribuidor, string motivo)
        {
            if (Order(pedidoParcial) == null)
                return Refuse("aceitarPedido", "Pedido " + pedidoParcial + " nao encontrado");
            if (!answered.Add(pedidoParcial))
                return Refuse("aceitarPedido", "Pedido " + pedidoParcial + " ja respondido");
            return Record("aceitarPedido", "Pedido " + pedidoParcial + " aceite " + aceite
                + ", pedido do distribuidor " + numeroDistribuidor + ", motivo: " + motivo);
        }

        private string RecusarItens(string pedidoParcial, string ean, string motivo)
        {
            XElement order = Order(pedidoParcial);
            if (order == null)
                return Refuse("recusarItens", "Pedido " + pedidoParcial + " nao encontrado");
            if (!order.Element("itens").Elements("item").Any(i => (string)i.Element("ean") == ean))
                return Refuse("recusarItens", "EAN " + ean + " nao encontrado no pedido " + pedidoParcial);
            return Record("recusarItens", "Pedido " + pedidoParcial + " item " + ean + " recusado: " + motivo);
        }

        private string EnviarRemessaReserva(string reserva, string flag, string nfXml, string motivo)
        {
            if (Order(reserva) == null)
                return Refuse("enviarRemessaReserva", "Reserva " + reserva + " nao encontrada");
            return Record("enviarRemessaReserva", String.Equals(flag, "true", StringComparison.OrdinalIgnoreCase)
                ? "Reserva " + reserva + " aceita: " + nfXml
                : "Reserva " + reserva + " recusada: " + motivo);
        }

        private XElement Order(string pedidoParcial)
        {
            return orders.FirstOrDefault(o => (string)o.Element("pedido_parcial") == pedidoParcial);
        }

        private string Record(string operation, string what)
        {
            Console.WriteLine(operation + ": " + what);
            return Response(operation, "OK", "");
        }

        private string Refuse(string operation, string message)
        {
            Console.WriteLine(operation + " refused: " + message);
            return Response(operation, "ERRO", message, operation == "pegarPedidos" ? new XElement("pedidos") : null);
        }

        private static string Response(string operation, string status, string message, params object[] content)
        {
            return Envelope(new XElement(Service + (operation + "Response"),
                new XElement("return", new XElement("status", status), new XElement("message", message), content)));
        }

        private static string Fault(string faultCode, string faultString, out int code)
        {
            code = 500;
            Console.WriteLine("fault: " + faultString);
            return Envelope(new XElement(Soap + "Fault",
                new XElement("faultcode", faultCode), new XElement("faultstring", faultString)));
        }

        private static string Envelope(XElement content)
        {
            return new XElement(Soap + "Envelope",
                new XAttribute(XNamespace.Xmlns + "SOAP-ENV", Soap),
                new XAttribute(XNamespace.Xmlns + "ns1", Service),
                new XAttribute(Soap + "encodingStyle", "http://schemas.xmlsoap.org/soap/encoding/"),
                new XElement(Soap + "Body", content)).ToString(SaveOptions.DisableFormatting);
        }
    }
}
