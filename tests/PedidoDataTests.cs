/*
 * Tests PedidoData and PedidoItemData against a database process started once per class. Orders
 * are written through the library's own Incluir and IncluirTornetor, approved by inserting a
 * ksPedido row and calling AlterarPedidoAprovacao, and ERP-side tables are seeded with raw
 * parameterized SQL. The database is shared by every test in the class and never reset. So each
 * test uses its own cod_pedido, partial-number and catalog id ranges, and it narrows results with
 * filters, Contains, Subset or Intersect wherever other tests' rows could appear.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using SELREVIK;
using Xunit;

/// <summary>
/// Runs the SQL Server stand-in, at the port of the library's connection string, on a fresh
/// database made by db/schema.sql.
/// </summary>
public sealed class SqlServerFixture : IDisposable
{
    /// <summary>
    /// Read once from the application configuration entry DataBaseAccess and used both by the
    /// helpers and, through PedidoData, by the library under test.
    /// </summary>
    public static readonly string ConnectionString = ConfigurationManager.ConnectionStrings["DataBaseAccess"].ConnectionString;

    private readonly string databaseFile = Path.GetTempFileName();
    private readonly StubProcess server;

    public SqlServerFixture()
    {
        // DataSource must have the "host,port" form. For example "localhost,5000" yields "5000",
        // while a data source without a comma throws IndexOutOfRangeException here.
        string port = new SqlConnectionStringBuilder(ConnectionString).DataSource.Split(',')[1];
        // The process receives the port, a temporary database file and the schema script to build
        // the tables from.
        server = new StubProcess("SqlServer", port, databaseFile, Path.Combine(StubProcess.Root, "db", "schema.sql"));
    }

    public void Dispose()
    {
        server.Dispose();
        File.Delete(databaseFile);
    }
}

public class PedidoDataTests : IClassFixture<SqlServerFixture>
{
    /// <summary>Runs parameterized SQL of the tests' own, as the ERP would fill its tables.</summary>
    private static DataTable Sql(string sql, params object[] values)
    {
        using (var connection = new SqlConnection(SqlServerFixture.ConnectionString))
        using (var command = new SqlCommand(sql, connection))
        {
            for (int i = 0; i < values.Length; i++)
                command.Parameters.AddWithValue("@p" + i, values[i]);
            connection.Open();
            var table = new DataTable();
            new SqlDataAdapter(command).Fill(table);
            return table;
        }
    }

    /// <summary>Stores an order as PegarPedidos builds it, with its items, on one command.</summary>
    private static PedidoData Store(int cod, int parcial, string nome, string estado, params string[] eans)
    {
        Func<string, EnderecoData> address = who => new EnderecoData
        {
            Responsavel = "Resp " + who, Telefone1 = "1100001111", Telefone2 = null, Cep = "01310100",
            Logradouro = "Rua " + who, Numero = "10", Complemento = "", Bairro = "Centro", Cidade = "Cidade " + who, Estado = estado
        };
        var pedido = new PedidoData
        {
            Cod_pedido = cod, Pedido_parcial = parcial, Pedido_compra_numero = "OC-" + parcial,
            Data_hora_finalizacao = "2026-12-01 10:00:00", Forma_pagamento = "Boleto", Condicao_pagamento = "30 dias",
            Valor_Desconto = 7.25m,
            Cliente = new ClienteData { Id = cod + 1, Nome = nome, Email = "compras@cliente.example", Cpf_cnpj = "11222333000144", Rg_ie = "ISENTO" },
            Endereco = new EnderecosData { Entrega = address("entrega"), Faturamento = address("faturamento") },
            Itens = eans.Select((ean, i) => new PedidoItemData
            {
                Ean = ean, Sku = "SKU-" + ean, Nome = "Produto " + ean, Lote = "",
                Quantidade = i + 2, Valor_unitario = 1.5f, Valor_total = (i + 2) * 1.5f
            }).ToArray()
        };
        using (var connection = new SqlConnection(SqlServerFixture.ConnectionString))
        using (SqlCommand command = connection.CreateCommand())
        {
            connection.Open();
            // Incluir must run first: it fills pedido.pedidoId, which is copied to each item
            // before IncluirTornetor stores it on the same command and open connection.
            pedido.Incluir(command);
            foreach (PedidoItemData item in pedido.Itens)
            {
                item.pedidoId = pedido.pedidoId;
                item.IncluirTornetor(command);
            }
        }
        return pedido;
    }

    /// <summary>Approves the order, generating its ksPedido row in the given situation.</summary>
    private static PedidoData Approve(PedidoData pedido, string situacao, string numeroIntegracao = "")
    {
        Sql("INSERT INTO ksPedido (pedidoId, pedidoSituacao, pedidoMotivoDescricao, pedidoNumeroIntegracao, estabelecimentoId, clienteId) VALUES (@p0, @p1, @p2, @p3, 1, @p4)",
            pedido.pedidoId + 1000, situacao, "Motivo " + situacao, numeroIntegracao, pedido.Cliente.Id);
        pedido.pedidoAprovado = true;
        pedido.usuarioAprovacao = "ana";
        pedido.DataAprovacao = DateTime.Now;
        pedido.pedidoIdGerado = pedido.pedidoId + 1000;
        // Approval fields are set on the object before AlterarPedidoAprovacao, which must report
        // success for the helper to return.
        Assert.True(pedido.AlterarPedidoAprovacao());
        return pedido;
    }

    private static int[] Ids(DataTable table)
    {
        // Expects an integer pedidoId column and throws on any other type.
        return table.Rows.Cast<DataRow>().Select(r => (int)r["pedidoId"]).ToArray();
    }

    private static PedidoData Filter(Action<PedidoData> set)
    {
        // Allocates the nested Cliente and billing address so a test can set Cliente.Nome or
        // Endereco.Faturamento.Estado. The delivery address stays null.
        var filter = new PedidoData { Cliente = new ClienteData(), Endereco = new EnderecosData { Faturamento = new EnderecoData() } };
        set(filter);
        return filter;
    }

    [Fact]
    public void IncluirStoresTheOrderWithClientAndAddresses()
    {
        PedidoData first = Store(31001, 7001, "Farmacia Norte", "AM", "7890000000011");
        PedidoData second = Store(31002, 7002, "Drogaria Sul", "RS", "7890000000028");

        // Consecutive Store calls get consecutive ids, since tests in one class run one at a time.
        Assert.Equal(first.pedidoId + 1, second.pedidoId);
        DataRow row = Filter(f => f.Pedido_parcial = 7001).ValidaPedidoCadastrado().Rows.Cast<DataRow>().Single();
        Assert.Equal(first.pedidoId, row["pedidoId"]);
        Assert.Equal(31001, row["cod_pedido"]);
        // clienteId is cod + 1, so order 31001 stores client 31002.
        Assert.Equal(31002, row["clienteId"]);
        Assert.Equal("Farmacia Norte", row["clienteNome"]);
        Assert.Equal(7.25m, row["valor_desconto"]);
        Assert.Equal("Rua faturamento", row["EndFatLogradouro"]);
        Assert.Equal("Resp entrega", row["EndEndResponsavel"]);
        Assert.Equal(DBNull.Value, row["EndEntTelefone2"]);
        Assert.Equal("AM", row["EndEntEstado"]);
        // pedidoData is set to the current time when the order is stored, and approval stays null
        // until AlterarPedidoAprovacao runs.
        Assert.InRange((DateTime)row["pedidoData"], DateTime.Now.AddMinutes(-5), DateTime.Now.AddMinutes(5));
        Assert.Equal(DBNull.Value, row["pedidoAprovado"]);
    }

    [Fact]
    public void ValidaPedidoCadastradoFiltersByPartialAndCodPedido()
    {
        PedidoData a = Store(32001, 7101, "Cliente A", "SP", "7890000000011");
        PedidoData b = Store(32002, 7102, "Cliente B", "SP", "7890000000011");

        Assert.Equal(new[] { b.pedidoId }, Ids(Filter(f => f.Pedido_parcial = 7102).ValidaPedidoCadastrado()));
        Assert.Equal(new[] { a.pedidoId }, Ids(Filter(f => f.Cod_pedido = 32001).ValidaPedidoCadastrado()));
        // Filters combine with AND: cod 32001 and partial 7102 belong to different orders, so
        // nothing matches.
        Assert.Empty(Ids(Filter(f => { f.Cod_pedido = 32001; f.Pedido_parcial = 7102; }).ValidaPedidoCadastrado()));
        // With no filter set, every stored order is returned, so both new ids must be among them.
        Assert.Subset(Ids(Filter(f => { }).ValidaPedidoCadastrado()).ToHashSet(), new[] { a.pedidoId, b.pedidoId }.ToHashSet());
    }

    [Fact]
    public void ListarFiltroAppliesEachFilterToOrdersWaitingApproval()
    {
        // The apostrophe in the client name checks that the name filter works on text containing a
        // quote. "D'Ajuda" matches part of "Farmacia D'Ajuda".
        PedidoData norte = Store(33001, 7201, "Farmacia D'Ajuda", "AM", "7890000000011");
        PedidoData sul = Store(33002, 7202, "Drogaria Sul", "RS", "7890000000028");

        Assert.Equal(new[] { norte.pedidoId }, Ids(Filter(f => f.pedidoId = norte.pedidoId).ListarFiltro()));
        Assert.Equal(new[] { sul.pedidoId }, Ids(Filter(f => f.Pedido_parcial = 7202).ListarFiltro()));
        Assert.Equal(new[] { norte.pedidoId }, Ids(Filter(f => f.Cliente.Nome = "D'Ajuda").ListarFiltro()));
        Assert.Contains(sul.pedidoId, Ids(Filter(f => f.Endereco.Faturamento.Estado = "RS").ListarFiltro()));
        Assert.DoesNotContain(norte.pedidoId, Ids(Filter(f => f.Endereco.Faturamento.Estado = "RS").ListarFiltro()));
        // A period from today to today includes orders stored today. The range ending yesterday
        // must return no order at all.
        Assert.Contains(sul.pedidoId, Ids(Filter(f => { f.FiltroPeriodoDe = DateTime.Today; f.FiltroPeriodoAte = DateTime.Today; }).ListarFiltro()));
        Assert.Empty(Filter(f => { f.FiltroPeriodoDe = DateTime.Today.AddDays(-9); f.FiltroPeriodoAte = DateTime.Today.AddDays(-1); }).ListarFiltro().Rows);
    }

    [Fact]
    public void AlterarPedidoAprovacaoTakesTheOrderOutOfListarFiltro()
    {
        PedidoData pedido = Approve(Store(34001, 7301, "Cliente Aprovado", "SP", "7890000000011"), "DIGITADO");

        // After approval the order no longer appears in ListarFiltro even when filtered by its own
        // id, because only orders waiting approval are listed.
        Assert.Empty(Filter(f => f.pedidoId = pedido.pedidoId).ListarFiltro().Rows);
        DataRow row = Filter(f => f.Pedido_parcial = 7301).ValidaPedidoCadastrado().Rows[0];
        Assert.Equal(true, row["pedidoAprovado"]);
        Assert.Equal("ana", row["usuarioAprovacao"]);
        Assert.Equal(pedido.pedidoIdGerado, row["pedidoIdGerado"]);
    }

    [Fact]
    public void FinalizarPedidoTakesTheOrderOutOfRetonaDadosPedidos()
    {
        PedidoData aberto = Approve(Store(19170, 7401, "Cliente Aberto", "SP", "7890000000011"), "DIGITADO");
        PedidoData integrado = Approve(Store(35002, 7402, "Cliente Integrado", "SP", "7890000000011"), "INTEGRADO");

        // A DIGITADO order is listed by RetonaDadosPedidos and an INTEGRADO one is not.
        Assert.Contains(aberto.pedidoId, Ids(aberto.RetonaDadosPedidos()));
        Assert.DoesNotContain(integrado.pedidoId, Ids(aberto.RetonaDadosPedidos()));
        // Intersect keeps only this test's two ids, so orders from other tests cannot change the
        // result.
        Assert.Equal(new[] { aberto.pedidoId }, Ids(aberto.RetonaDadosPedidosAceitar()).Intersect(new[] { aberto.pedidoId, integrado.pedidoId }));

        aberto.pedidoFinalizado = true;
        aberto.pedidoFinalizadoData = DateTime.Now;
        aberto.RetornoIntegracao = "Finalizado";
        // Once FinalizarPedido records the finalization, the order leaves RetonaDadosPedidos.
        Assert.True(aberto.FinalizarPedido());
        Assert.DoesNotContain(aberto.pedidoId, Ids(aberto.RetonaDadosPedidos()));
    }

    [Fact]
    public void FaturarPedidoTakesTheOrderOutOfRetonaPedidosFaturar()
    {
        PedidoData pedido = Approve(Store(36001, 7501, "Cliente Faturar", "SP", "7890000000011"), "FATURADO", "INT-7501");
        PedidoData semNota = Approve(Store(36002, 7502, "Cliente Sem Nota", "SP", "7890000000011"), "FATURADO", "");
        // The invoice row matches the first order through nr_pedcli = "INT-7501". The second order
        // has an empty integration number, so it has no invoice and stays out of
        // RetonaPedidosFaturar.
        Sql("INSERT INTO ksNotaFiscal (nr_pedcli, cod_estabel, serie, nr_nota_fis) VALUES (@p0, @p1, @p2, @p3)", "INT-7501", "01", "1", "000123");

        DataRow row = pedido.RetonaPedidosFaturar().Rows.Cast<DataRow>().Single(r => (int)r["pedidoId"] == pedido.pedidoId);
        Assert.Equal("000123", row["nr_nota_fis"]);
        Assert.Equal(36001, row["cod_pedido"]);
        Assert.DoesNotContain(semNota.pedidoId, Ids(pedido.RetonaPedidosFaturar()));

        pedido.pedidoFaturado = true;
        pedido.pedidoFaturadoData = DateTime.Now;
        pedido.RetornoIntegracao = "Faturado";
        // Recording the invoicing removes the order from RetonaPedidosFaturar.
        Assert.True(pedido.FaturarPedido());
        Assert.DoesNotContain(pedido.pedidoId, Ids(pedido.RetonaPedidosFaturar()));
    }

    [Fact]
    public void EntregarPedidoTakesTheOrderOutOfRetonaPedidosEntrega()
    {
        PedidoData pedido = Approve(Store(37001, 7601, "Cliente Entrega", "SP", "7890000000011"), "FATURADO", "INT-7601");
        PedidoData semCliente = Approve(Store(37002, 7602, "Cliente Sem Cadastro", "SP", "7890000000011"), "FATURADO", "INT-7602");
        // The client id of order 37001 is 37002, so only that order gets a ksCliente row. Order
        // 37002 (client 37003) has none and is left out of RetonaPedidosEntrega.
        Sql("INSERT INTO ksCliente (clienteId, clienteIdERP) VALUES (@p0, @p1)", pedido.Cliente.Id, "ERP-37002");

        DataRow row = pedido.RetonaPedidosEntrega().Rows.Cast<DataRow>().Single(r => (int)r["pedidoId"] == pedido.pedidoId);
        Assert.Equal("ERP-37002", row["clienteIdERP"]);
        Assert.DoesNotContain(semCliente.pedidoId, Ids(pedido.RetonaPedidosEntrega()));

        pedido.pedidoEntregue = true;
        pedido.dataEntrega = DateTime.Now;
        pedido.RetornoIntegracao = "Entregue";
        // Recording the delivery removes the order from RetonaPedidosEntrega.
        Assert.True(pedido.EntregarPedido());
        Assert.DoesNotContain(pedido.pedidoId, Ids(pedido.RetonaPedidosEntrega()));
    }

    [Fact]
    public void AtualizarMsgIntegracaoWritesOnlyTheMessage()
    {
        PedidoData pedido = Approve(Store(38001, 7701, "Cliente Mensagem", "SP", "7890000000011"), "DIGITADO");
        pedido.RetornoIntegracao = "Erro no ERP: cliente bloqueado";

        // Only RetornoIntegracao is written, and pedidoFinalizado stays null even though the order
        // was approved.
        Assert.True(pedido.AtualizarMsgIntegracao());
        DataRow row = Sql("SELECT RetornoIntegracao, pedidoFinalizado FROM ksPedidoTornetor WHERE pedidoId = @p0", pedido.pedidoId).Rows[0];
        Assert.Equal("Erro no ERP: cliente bloqueado", row["RetornoIntegracao"]);
        Assert.Equal(DBNull.Value, row["pedidoFinalizado"]);
    }

    [Fact]
    public void RetonaHistRepresentanteListsTheRowsNotSent()
    {
        // Inserts ids 1 to 3 and marks only id 2 as sent (id == 2 binds as a bit). The result must
        // be ids 1 and 3 in that order.
        for (int id = 1; id <= 3; id++)
            Sql("INSERT INTO KsHistRepresentante (ID, ClienteId, ClienteidERP, RepresentanteIdOld, RepresentanteId, Medicoid, Data, Usuarioid, Enviado) VALUES (@p0, @p1, @p2, 10, 20, 30, @p3, 5, @p4)",
                id, 700 + id, "ERP-" + id, DateTime.Today, id == 2);

        DataTable hist = new PedidoData().RetonaHistRepresentante();
        Assert.Equal(new[] { 1, 3 }, hist.Rows.Cast<DataRow>().Select(r => (int)r["ID"]));
        Assert.Equal("ERP-3", hist.Rows[1]["ClienteidERP"]);
        Assert.Equal(DateTime.Today, hist.Rows[1]["Data"]);
        Assert.Equal(false, hist.Rows[1]["Enviado"]);
    }

    [Fact]
    public void ListaritensPedidoJoinsTheCatalogAndLeavesOutUnknownItems()
    {
        // Catalog ids 1 to 4 are used only by this test, and statements without parameters go
        // through the same helper.
        Sql("INSERT INTO ksUnidadeMedida VALUES (1, 'CX'); INSERT INTO KsFamiliaComercial VALUES (2, 'Medicamentos'); INSERT INTO ksFamiliaMaterial VALUES (3); INSERT INTO ksFabricante VALUES (4)");
        Sql("INSERT INTO KsItem (itemId, itemDescricao, itemInfComplementar, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, codidentific, itemConv118, itemIsentoIcms) VALUES (@p0, @p1, @p2, 1, 2, 3, 4, 0, 'C1', NULL, 1)",
            501, "Dipirona", "7891000000501");
        Sql("INSERT INTO KsItem (itemId, itemDescricao, itemInfComplementar, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, codidentific, itemConv118, itemIsentoIcms) VALUES (@p0, @p1, @p2, 1, 2, 3, 4, 1, 'C2', 1, NULL)",
            502, "Soro", "7891000000502");
        // EANs 501 and 502 exist in KsItem through itemInfComplementar, while 999 does not. The
        // listing must therefore leave out the third item.
        PedidoData pedido = Store(39001, 7801, "Cliente Itens", "SP", "7891000000501", "7891000000502", "7891000000999");

        DataTable itens = new PedidoItemData { pedidoId = pedido.pedidoId }.ListaritensPedido();
        Assert.Equal(new[] { "7891000000501", "7891000000502" }, itens.Rows.Cast<DataRow>().Select(r => (string)r["ean"]).OrderBy(e => e));
        DataRow soro = itens.Rows.Cast<DataRow>().Single(r => (int)r["itemId"] == 502);
        Assert.Equal("CX", soro["unidadeMedidaSigla"]);
        Assert.Equal("Medicamentos", soro["familiaComercialDescricao"]);
        // Soro is the second EAN, so its quantity is 3 and its total 3 × 1.5 = 4.5.
        Assert.Equal(3.0, soro["quantidade"]);
        Assert.Equal(4.5, soro["valor_total"]);
        // An item that was never refused, whose recusado column stays null in
        // ksPedidoItemTornetor, is listed as 0. The null itemIsentoIcms likewise comes back as 0.
        // Convert.ToInt32 accepts these values whether they arrive as bit or integer.
        Assert.Equal(0, Convert.ToInt32(soro["recusado"]));
        Assert.Equal(0, Convert.ToInt32(soro["itemIsentoIcms"]));
        Assert.Equal(1, Convert.ToInt32(soro["itemConv118"]));
    }

    [Fact]
    public void RecusarItemRefusesOneItemOfTheOrder()
    {
        // Catalog ids 11 to 14 keep this test's rows apart from those of
        // ListaritensPedidoJoinsTheCatalogAndLeavesOutUnknownItems.
        Sql("INSERT INTO ksUnidadeMedida VALUES (11, 'UN'); INSERT INTO KsFamiliaComercial VALUES (12, 'Materiais'); INSERT INTO ksFamiliaMaterial VALUES (13); INSERT INTO ksFabricante VALUES (14)");
        Sql("INSERT INTO KsItem (itemId, itemDescricao, itemInfComplementar, UnidadeMedidaId, familiaComercialId, familiaMaterialId, fabricanteId, itemControlado, codidentific) VALUES (601, 'Luva', '7891000000601', 11, 12, 13, 14, 0, 'C6')");
        // Only EAN 601 is in the catalog, so each order lists exactly one item. Both orders carry
        // 601 to show that refusal is limited to its own order.
        PedidoData recusado = Store(40001, 7901, "Cliente Recusa", "SP", "7891000000601", "7891000000618");
        PedidoData outro = Store(40002, 7902, "Cliente Outro", "SP", "7891000000601");

        Assert.True(new PedidoItemData { pedidoId = recusado.pedidoId, Ean = "7891000000601", recusado = true, motivoRecusa = "Sem estoque" }.RecusarItem());

        Assert.Equal(1, Convert.ToInt32(new PedidoItemData { pedidoId = recusado.pedidoId }.ListaritensPedido().Rows[0]["recusado"]));
        Assert.Equal(0, Convert.ToInt32(new PedidoItemData { pedidoId = outro.pedidoId }.ListaritensPedido().Rows[0]["recusado"]));
        // Ordered by EAN, row 0 is the refused 601 with its reason. Row 1 is 618, whose recusado
        // stays null.
        DataTable itens = Sql("SELECT motivoRecusa, recusado FROM ksPedidoItemTornetor WHERE pedidoId = @p0 ORDER BY ean", recusado.pedidoId);
        Assert.Equal("Sem estoque", itens.Rows[0]["motivoRecusa"]);
        Assert.Equal(DBNull.Value, itens.Rows[1]["recusado"]);
    }

    [Fact]
    public void FailingStatementSurfacesWithTheServersMessage()
    {
        // Copies the table's CREATE statement from the schema before dropping it. [^;]* stops at
        // the first semicolon, so the definition must not contain one.
        string create = Regex.Match(File.ReadAllText(Path.Combine(StubProcess.Root, "db", "schema.sql")), @"CREATE TABLE ksPedidoItemTornetor \([^;]*\)").Value;
        Sql("DROP TABLE ksPedidoItemTornetor");
        try
        {
            // Reading surfaces the database error as a SqlException. RecusarItem surfaces it as a
            // plain Exception with the same message, and Assert.Throws<Exception> matches only
            // that exact type.
            SqlException read = Assert.Throws<SqlException>(() => new PedidoItemData { pedidoId = 1 }.ListaritensPedido());
            Assert.Contains("no such table: ksPedidoItemTornetor", read.Message);
            Exception update = Assert.Throws<Exception>(() => new PedidoItemData { pedidoId = 1, recusado = true }.RecusarItem());
            Assert.Contains("no such table: ksPedidoItemTornetor", update.Message);
        }
        finally
        {
            // Recreating the table in finally keeps it for the later tests that share this
            // database, even when an assertion fails.
            Sql(create);
        }
    }
}
