/*
 * Exercises IntegraTornetor against a service process that is started once for the whole test
 * class. The fixture writes three orders to a temporary XML file and starts StubProcess at the
 * scheme, host and port of the endpoint configured for TornetorWebservicePortClient. It passes the
 * process the account and that file. Each test instance logs in from its constructor and uses the
 * resulting token. The service keeps what tests change (accepted and refused orders) across tests,
 * so each assertion picks orders by their partial number and does not count them.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using SELREVIK;
using SELREVIK.TornetorWebService;
using Xunit;

/// <summary>
/// Runs the web service stand-in, at the address of the library's endpoint, with the tests' own
/// orders and account.
/// </summary>
public sealed class TornetorServiceFixture : IDisposable
{
    /// <summary>
    /// The same account is handed to the service process at startup and used for every Login call,
    /// so both constants must keep matching.
    /// </summary>
    public const string Usuario = "distribuidor";
    public const string Senha = "s3nha";

    /// <summary>
    /// GetTempFileName already creates an empty file here, and the constructor then overwrites it
    /// with the orders document.
    /// </summary>
    private readonly string ordersFile = Path.GetTempFileName();
    public readonly StubProcess Service;

    public TornetorServiceFixture()
    {
        // Three orders keyed by partial numbers 9001 to 9003, the keys the tests look up. Order
        // 9001 carries two EANs, 9002 one and 9003 two.
        new XElement("pedidos",
            Order(18643, 9001, "Farmacia Norte", "AM", "7890000000011", "7890000000028"),
            Order(18982, 9002, "Drogaria Sul", "RS", "7890000000035"),
            Order(19082, 9003, "Clinica Leste", "BA", "7890000000042", "7890000000059")).Save(ordersFile);
        Uri address = new TornetorWebservicePortClient("TornetorWebservicePort").Endpoint.Address.Uri;
        Service = new StubProcess("TornetorService", address.GetLeftPart(UriPartial.Authority) + "/", Usuario, Senha, ordersFile);
    }

    /// <summary>
    /// Builds one order element with several derived values. Client id is cod + 1, so 18643 gives
    /// 18644. Address number is the partial number. Item i gets quantity i + 2 and total quantity ×
    /// 1.5, so the second EAN gets 3 and 4.5.
    /// </summary>
    private static XElement Order(int cod, int parcial, string cliente, string estado, params string[] eans)
    {
        // Delivery and billing addresses share every value except the texts built from the element
        // name, and both carry the same state.
        Func<string, XElement> address = who => new XElement(who,
            new XElement("responsavel", "Resp " + who), new XElement("telefone1", "1100001111"), new XElement("telefone2", ""),
            new XElement("cep", "69000000"), new XElement("logradouro", "Rua " + who), new XElement("numero", parcial),
            new XElement("complemento", ""), new XElement("bairro", "Centro"), new XElement("cidade", "Cidade " + who),
            new XElement("estado", estado));
        // No lote element is written. The order-reading test expects Lote to come back as an empty
        // string anyway.
        return new XElement("item",
            new XElement("cod_pedido", cod), new XElement("pedido_parcial", parcial),
            new XElement("pedido_compra_numero", "OC-" + parcial), new XElement("data_hora_finalizacao", "2026-12-01 10:00:00"),
            new XElement("forma_pagamento", "Boleto"), new XElement("condicao_pagamento", "30 dias"),
            new XElement("valor_desconto", "7.25"),
            new XElement("cliente", new XElement("id", cod + 1), new XElement("nome", cliente),
                new XElement("email", "compras@cliente.example"), new XElement("cpf_cnpj", "11222333000144"), new XElement("rg_ie", "ISENTO")),
            new XElement("endereco", address("entrega"), address("faturamento")),
            new XElement("itens", eans.Select((ean, i) => new XElement("item",
                new XElement("ean", ean), new XElement("sku", "SKU-" + ean), new XElement("nome", "Produto " + ean),
                new XElement("quantidade", i + 2), new XElement("valor_unitario", "1.5"), new XElement("valor_total", (i + 2) * 1.5)))));
    }

    /// <summary>
    /// Disposes the service process first and only then deletes the orders file that was handed to
    /// it.
    /// </summary>
    public void Dispose()
    {
        Service.Dispose();
        File.Delete(ordersFile);
    }
}

/// <summary>
/// xUnit creates a new instance for every test but shares one fixture, so every test logs in again
/// against the same running service.
/// </summary>
public class IntegraTornetorTests : IClassFixture<TornetorServiceFixture>
{
    private readonly TornetorServiceFixture fixture;
    private readonly IntegraTornetor integra = new IntegraTornetor();
    private readonly string token;

    public IntegraTornetorTests(TornetorServiceFixture fixture)
    {
        this.fixture = fixture;
        // Each login yields a different token, as LoginGivesTokenAndValidade checks against this
        // one.
        token = integra.Login(TornetorServiceFixture.Usuario, TornetorServiceFixture.Senha).Token;
    }

    [Fact]
    public void LoginGivesTokenAndValidade()
    {
        // A separate IntegraTornetor logs in a second time, so its token must differ from the
        // constructor's. Validade must parse as a DateTime later than now.
        IntegraQuamerenLogin login = new IntegraTornetor().Login(TornetorServiceFixture.Usuario, TornetorServiceFixture.Senha);

        Assert.Equal("OK", login.status);
        Assert.Equal("", login.message);
        Assert.Equal(32, login.Token.Length);
        Assert.NotEqual(token, login.Token);
        Assert.True(DateTime.Parse(login.Validade) > DateTime.Now);
    }

    [Fact]
    public void PegarPedidosReadsOrdersWithClientAddressesAndItems()
    {
        IntegraTornetorPegarPedidos pedidos = integra.PegarPedidos(token);

        Assert.Equal("OK", pedidos.status);
        // Orders are chosen by partial number with Single, which fails on a missing or duplicated
        // order, and the test never counts the list. This keeps the test unaffected by another
        // test accepting 9003.
        PedidoData norte = pedidos.ListPedidos.Single(p => p.Pedido_parcial == 9001);
        PedidoData sul = pedidos.ListPedidos.Single(p => p.Pedido_parcial == 9002);
        Assert.Equal(18643, norte.Cod_pedido);
        Assert.Equal("OC-9001", norte.Pedido_compra_numero);
        Assert.Equal("2026-12-01 10:00:00", norte.Data_hora_finalizacao);
        Assert.Equal("Boleto", norte.Forma_pagamento);
        Assert.Equal("30 dias", norte.Condicao_pagamento);
        Assert.Equal(7.25m, norte.Valor_Desconto);
        Assert.Equal(18644, norte.Cliente.Id);
        Assert.Equal("Farmacia Norte", norte.Cliente.Nome);
        Assert.Equal("compras@cliente.example", norte.Cliente.Email);
        Assert.Equal("11222333000144", norte.Cliente.Cpf_cnpj);
        Assert.Equal("ISENTO", norte.Cliente.Rg_ie);
        Assert.Equal("Rua entrega", norte.Endereco.Entrega.Logradouro);
        Assert.Equal("Resp entrega", norte.Endereco.Entrega.Responsavel);
        Assert.Equal("Cidade faturamento", norte.Endereco.Faturamento.Cidade);
        Assert.Equal("AM", norte.Endereco.Faturamento.Estado);
        // Numero is compared as a string because the fixture writes the partial number into the
        // address number element.
        Assert.Equal("9001", norte.Endereco.Faturamento.Numero);
        Assert.Equal(new[] { "7890000000011", "7890000000028" }, norte.Itens.Select(i => i.Ean));
        Assert.Equal("SKU-7890000000028", norte.Itens[1].Sku);
        Assert.Equal("Produto 7890000000028", norte.Itens[1].Nome);
        // 3, 1.5 and 4.5 are exactly representable as float, so exact equality is reliable here.
        Assert.Equal(3f, norte.Itens[1].Quantidade);
        Assert.Equal(1.5f, norte.Itens[1].Valor_unitario);
        Assert.Equal(4.5f, norte.Itens[1].Valor_total);
        Assert.Equal("", norte.Itens[1].Lote);
        Assert.Equal("Drogaria Sul", sul.Cliente.Nome);
        Assert.Equal("RS", sul.Endereco.Entrega.Estado);
        Assert.Single(sul.Itens);
    }

    [Fact]
    public void AceitarPedidoTakesTheOrderOutOfPegarPedidos()
    {
        // Accepts order 9003 with flag "S" and distributor order number 4455. Printed must then
        // show all four values in the service's line.
        IntegraTornetorAceitarPedido aceite = integra.AceitarPedido(token, 9003, "S", 4455, "Estoque disponivel");

        Assert.Equal("OK", aceite.status);
        Assert.True(fixture.Service.Printed("Pedido 9003 aceite S, pedido do distribuidor 4455, motivo: Estoque disponivel"));
        // Once accepted, the order leaves PegarPedidos, and a second acceptance of the same order
        // answers ERRO.
        Assert.DoesNotContain(integra.PegarPedidos(token).ListPedidos, p => p.Pedido_parcial == 9003);
        Assert.Equal("ERRO", integra.AceitarPedido(token, 9003, "S", 4455, "de novo").status);
    }

    [Fact]
    public void RecusarItensRefusesAnItemOfTheOrder()
    {
        // Both items of 9001 can be refused one after another. The second reason has a comma and
        // an accented letter, and it must reach the service's printed line unchanged.
        Assert.Equal("OK", integra.RecusarItens(token, 9001, "7890000000028", "Sem estoque").status);
        Assert.True(fixture.Service.Printed("Pedido 9001 item 7890000000028 recusado: Sem estoque"));
        Assert.Equal("OK", integra.RecusarItens(token, 9001, "7890000000011", "Embalagem avariada, sem reposição").status);
        Assert.True(fixture.Service.Printed("Pedido 9001 item 7890000000011 recusado: Embalagem avariada, sem reposição"));

        // This EAN belongs to order 9002, so refusing it on 9001 fails with a message naming both
        // the EAN and the order.
        IntegraTornetorRecusarItens unknownEan = integra.RecusarItens(token, 9001, "7890000000035", "Sem estoque");
        Assert.Equal("ERRO", unknownEan.status);
        Assert.Equal("EAN 7890000000035 nao encontrado no pedido 9001", unknownEan.message);
    }

    [Fact]
    public void InformaEstoqueSendsTheItemsOfTheCnpj()
    {
        // The stock list keeps its "ean;quantity|ean;quantity" text form and arrives exactly as
        // sent.
        Assert.Equal("OK", integra.InformaEstoque(token, "11222333000144", "7890000000011;40|7890000000028;0").status);
        Assert.True(fixture.Service.Printed("Estoque do CNPJ 11222333000144: 7890000000011;40|7890000000028;0"));
    }

    [Fact]
    public void FaturarPedidoSendsTheInvoiceXml()
    {
        Assert.Equal("OK", integra.FaturarPedido(token, 9002, "<nfeProc><NFe>123</NFe></nfeProc>").status);
        Assert.True(fixture.Service.Printed("Pedido 9002 faturado: <nfeProc><NFe>123</NFe></nfeProc>"));
        // The second invoice holds a CDATA section, a query string and pipes. The check that it is
        // printed verbatim shows the XML travels as text and is not reinterpreted.
        string nfce = "<NFe><infNFeSupl><qrCode><![CDATA[https://nfce.example/qrcode?p=35261211222333000144|2|1]]></qrCode></infNFeSupl></NFe>";
        Assert.Equal("OK", integra.FaturarPedido(token, 9002, nfce).status);
        Assert.True(fixture.Service.Printed("Pedido 9002 faturado: " + nfce));
    }

    [Fact]
    public void FaturarPedidoReservaSendsTheInvoiceXml()
    {
        Assert.Equal("OK", integra.FaturarPedidoReserva(token, "<nfeProc><NFe>456</NFe></nfeProc>").status);
        Assert.True(fixture.Service.Printed("Reserva faturada: <nfeProc><NFe>456</NFe></nfeProc>"));
    }

    [Fact]
    public void EntegrarPedidoSendsDateAndReceiver()
    {
        Assert.Equal("OK", integra.EntegrarPedido(token, 9002, "2026-12-12", "Maria Souza").status);
        Assert.True(fixture.Service.Printed("Pedido 9002 entregue em 2026-12-12 a Maria Souza"));
        // The ampersand in the receiver name must appear unchanged in the printed line, so it has
        // to survive encoding in the request and decoding by the service.
        Assert.Equal("OK", integra.EntegrarPedido(token, 9002, "2026-12-13", "Souza & Filhos").status);
        Assert.True(fixture.Service.Printed("Pedido 9002 entregue em 2026-12-13 a Souza & Filhos"));
    }

    [Fact]
    public void EnviarRemessaReservaSendsAcceptanceOrRefusal()
    {
        // Acceptance sends the invoice XML with an empty reason, and refusal sends an empty XML
        // with a reason. The printed verb ("aceita" or "recusada") follows the boolean.
        Assert.Equal("OK", integra.EnviarRemessaReserva(token, true, 9001, "<nfeProc>789</nfeProc>", "").status);
        Assert.True(fixture.Service.Printed("Reserva 9001 aceita: <nfeProc>789</nfeProc>"));
        Assert.Equal("OK", integra.EnviarRemessaReserva(token, false, 9002, "", "Fora do prazo").status);
        Assert.True(fixture.Service.Printed("Reserva 9002 recusada: Fora do prazo"));
    }

    [Fact]
    public void WrongPasswordIsRefusedWithoutToken()
    {
        IntegraQuamerenLogin login = new IntegraTornetor().Login(TornetorServiceFixture.Usuario, "errada");

        // A refused login yields a non-OK status, the fixed message and a null Token.
        Assert.NotEqual("OK", login.status);
        Assert.Equal("Usuario ou senha invalidos", login.message);
        Assert.Null(login.Token);
        // A password containing XML markup characters is refused the same way and does not become
        // a fault.
        Assert.Equal("Usuario ou senha invalidos", new IntegraTornetor().Login(TornetorServiceFixture.Usuario, "s3nha<&>").message);
    }

    [Fact]
    public void UnknownTokenIsRefused()
    {
        // An unknown token gives ERRO with a message. ListPedidos is then an empty list, because
        // Assert.Empty would throw on null.
        IntegraTornetorPegarPedidos pedidos = integra.PegarPedidos("naoexiste");
        Assert.Equal("ERRO", pedidos.status);
        Assert.Equal("Token invalido ou expirado", pedidos.message);
        Assert.Empty(pedidos.ListPedidos);

        Assert.Equal("ERRO", integra.EntegrarPedido("naoexiste", 9002, "2026-12-12", "Maria").status);
    }

    [Fact]
    public void UnknownOrderIsRefused()
    {
        // 777 is not among the fixture's orders, and invoicing, accepting and sending a reserve
        // shipment all answer ERRO for it.
        IntegraTornetorFaturarPedido fatura = integra.FaturarPedido(token, 777, "<nfe/>");
        Assert.Equal("ERRO", fatura.status);
        Assert.Equal("Pedido 777 nao encontrado", fatura.message);
        Assert.Equal("ERRO", integra.AceitarPedido(token, 777, "S", 1, "").status);
        Assert.Equal("ERRO", integra.EnviarRemessaReserva(token, true, 777, "<nfe/>", "").status);
    }

    [Fact]
    public void FaturarPedidoRethrowsTheSoapFault()
    {
        // The service cannot read an invoice XML that is not well-formed and answers a fault
        WebException fault = Assert.Throws<WebException>(() => integra.FaturarPedido(token, 9001, "<nfeProc><NFe>123</nfeProc>"));

        // The fault comes back as a WebException carrying the HTTP 500 response, not as a result
        // whose status is ERRO.
        Assert.Equal(WebExceptionStatus.ProtocolError, fault.Status);
        Assert.Equal(HttpStatusCode.InternalServerError, ((HttpWebResponse)fault.Response).StatusCode);
    }
}
