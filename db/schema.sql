-- The tables that src/Batch_EOD.cs reads and updates, with just the columns it names.
CREATE SCHEMA IF NOT EXISTS dbo;

CREATE TABLE IF NOT EXISTS dbo.XCARRIER_SUPPLIER_BATCH_SHIPMENTS (
    SCANNEDBATCHID varchar(50),
    REQUESTNO varchar(50),
    MATERIALID varchar(50),
    SHIPTOADDRESSLINE3 varchar(50),
    QTY varchar(50),
    TRACKING_NO varchar(50),
    ECS_SHIPPINGNO varchar(50),
    STATUS varchar(50),
    HTSCODE varchar(50),
    SHIPDATE timestamp
);

CREATE TABLE IF NOT EXISTS dbo.XCARRIER_SUPPLIER_SHIPMENTS (
    SHIPPING_NUM varchar(50),
    DELIVERY_NUM varchar(50),
    TRACKING_NUMBER varchar(50),
    MANIFEST_ID varchar(50),
    SHIPMENT_STATUS varchar(50),
    LATITUDE varchar(50),
    SHIP_DATE timestamp
);

CREATE TABLE IF NOT EXISTS dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER (
    HANDLING_UNIT varchar(50),
    SHIPPING_NUM varchar(50),
    TRACKING_NUM varchar(50)
);

CREATE TABLE IF NOT EXISTS dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER (
    HANDLING_UNIT varchar(50),
    ITEMNUM varchar(50),
    PRODUCT_NUM varchar(50),
    ITEM_DESCRIPTION varchar(200),
    PARTIAL_QUANTITY numeric,
    SERIAL_NUM varchar(50)
);

CREATE TABLE IF NOT EXISTS dbo.XCARRIER_EDI_BATCH_STANDARD (
    BatchNo varchar(50),
    PONo varchar(50),
    InvoiceNo varchar(50),
    ItemNo varchar(50),
    Line_No varchar(50),
    Quantity varchar(50),
    TrackingNo varchar(50),
    PIStatus varchar(50)
);
