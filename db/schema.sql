-- The tables that the library's SQL names, with only the columns it reads or writes.
-- One T-SQL batch; the SQL Server stand-in (stubs/SqlServer) runs it on a fresh database.

-- Orders fetched from the web service, and their items
CREATE TABLE ksPedidoTornetor (
    pedidoId INT IDENTITY(1,1) PRIMARY KEY,
    cod_pedido INT,
    pedido_parcial INT,
    pedido_compra_numero NVARCHAR(50),
    data_hora_finalizacao NVARCHAR(30),
    formaPagamento NVARCHAR(50),
    condicaoPagamento NVARCHAR(50),
    valor_desconto DECIMAL(18,2),
    clienteId INT,
    clienteNome NVARCHAR(150),
    clienteCpf_cnpj NVARCHAR(20),
    clienteRgIE NVARCHAR(20),
    clientEmail NVARCHAR(150),
    EndFatResponsavel NVARCHAR(100),
    EndFatTelefone1 NVARCHAR(20),
    EndFatTelefone2 NVARCHAR(20),
    EndFatCep NVARCHAR(10),
    EndFatLogradouro NVARCHAR(150),
    EndFatNumero NVARCHAR(20),
    EndFatComplemento NVARCHAR(100),
    EndFatBairro NVARCHAR(100),
    EndFatCidade NVARCHAR(100),
    EndFatEstado NVARCHAR(2),
    EndEndResponsavel NVARCHAR(100),
    EndEntTelefone1 NVARCHAR(20),
    EndEntTelefone2 NVARCHAR(20),
    EndEntCep NVARCHAR(10),
    EndEntLogradouro NVARCHAR(150),
    EndEntNumero NVARCHAR(20),
    EndEntComplemento NVARCHAR(100),
    EndEntBairro NVARCHAR(100),
    EndEntCidade NVARCHAR(100),
    EndEntEstado NVARCHAR(2),
    pedidoData DATETIME,
    pedidoAprovado BIT NULL,
    usuarioAprovacao NVARCHAR(50),
    DataAprovacao DATETIME,
    pedidoIdGerado INT,
    pedidoFinalizado BIT NULL,
    pedidoFinalizadoData DATETIME,
    pedidoFaturado BIT NULL,
    pedidoFaturadoData DATETIME,
    pedidoEntregue BIT NULL,
    dataEntrega DATETIME,
    recebidoPor NVARCHAR(100),
    RetornoIntegracao NVARCHAR(1000)
);

CREATE TABLE ksPedidoItemTornetor (
    pedidoId INT,
    ean NVARCHAR(20),
    sku NVARCHAR(50),
    nome NVARCHAR(200),
    quantidade FLOAT,
    valor_unitario FLOAT,
    valor_total FLOAT,
    lote NVARCHAR(50),
    recusado BIT NULL,
    motivoRecusa NVARCHAR(200)
);

-- The ERP's orders, invoices and clients
CREATE TABLE ksPedido (
    pedidoId INT PRIMARY KEY,
    pedidoSituacao NVARCHAR(30),
    pedidoMotivoDescricao NVARCHAR(200),
    pedidoNumeroIntegracao NVARCHAR(30),
    estabelecimentoId INT,
    clienteId INT
);

CREATE TABLE ksNotaFiscal (
    nr_pedcli NVARCHAR(30),
    cod_estabel NVARCHAR(10),
    serie NVARCHAR(5),
    nr_nota_fis NVARCHAR(20)
);

CREATE TABLE ksCliente (
    clienteId INT PRIMARY KEY,
    clienteIdERP NVARCHAR(20)
);

-- The ERP's catalog
CREATE TABLE KsItem (
    itemId INT PRIMARY KEY,
    itemDescricao NVARCHAR(200),
    itemInfComplementar NVARCHAR(50),
    UnidadeMedidaId INT,
    familiaComercialId INT,
    familiaMaterialId INT,
    fabricanteId INT,
    itemControlado BIT,
    codidentific NVARCHAR(30),
    itemConv118 BIT NULL,
    itemIsentoIcms BIT NULL
);

CREATE TABLE ksUnidadeMedida (
    unidadeMedidaId INT PRIMARY KEY,
    unidadeMedidaSigla NVARCHAR(10)
);

CREATE TABLE KsFamiliaComercial (
    familiaComercialId INT PRIMARY KEY,
    familiaComercialDescricao NVARCHAR(100)
);

CREATE TABLE ksFamiliaMaterial (
    familiaMaterialId INT PRIMARY KEY
);

CREATE TABLE ksFabricante (
    fabricanteId INT PRIMARY KEY
);

CREATE TABLE ksItemIsentoFrete (
    itemId INT
);

-- Representative changes waiting to be sent
CREATE TABLE KsHistRepresentante (
    ID INT PRIMARY KEY,
    ClienteId INT,
    ClienteidERP NVARCHAR(20),
    RepresentanteIdOld INT,
    RepresentanteId INT,
    Medicoid INT,
    Data DATETIME,
    Usuarioid INT,
    Enviado BIT
);
