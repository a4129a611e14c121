/*
 * Runs each end-of-day job of Batch_EOD against database rows seeded per test. It then checks what
 * was sent by reading calls.log, which holds one JSON record per web-service call in call order.
 * The constructor empties the five tables, the call log and the exception file, so a test's
 * assertions only see its own rows and calls. Helpers insert rows through numbered @p parameters
 * and read results back as space-joined strings, so expected values compare as plain text.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using BATCHSHIPMENTS_EOD;
using Xunit;

// The job tests share the database and the web-service stand-in's log.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each job through a Batch_EOD as Program.Main uses it, against PostgreSQL and the web-service stand-in
// that stubs/start starts.
public class JobTests
{
    /// <summary>
    /// Mirrors one line of calls.log: the service's public name, the request's lines as
    /// field-to-value maps, and a number. The property names must match the JSON keys exactly,
    /// because JsonSerializer compares them case-sensitively by default.
    /// </summary>
    record Call(string publicName, List<Dictionary<string, string>> lines, string number);

    /// <summary>
    /// Found by climbing from the test binaries to the folder that holds stubs, so it does not
    /// depend on the working directory.
    /// </summary>
    static readonly string CallsLog = Path.Combine(Root(), "stubs", "webservice", "calls.log");
    /// <summary>
    /// Nine in the morning of the run date. Seeded shipments and lines are dated today, unlike the
    /// eight-days-old line in the first test, which is expected not to be sent.
    /// </summary>
    static readonly DateTime Today = DateTime.Today.AddHours(9);
    // Where a step keeps its last error (a plain file name in the working directory on Linux).
    const string ExceptionFile = @"C:\Quabenix\PurchaseInvoice\Exception\exceptionresult.xml";

    public JobTests()
    {
        // Every test starts with these tables empty, so the Single() calls and row lists in its
        // assertions only see that test's data.
        foreach (var table in new[] { "XCARRIER_SUPPLIER_BATCH_SHIPMENTS", "XCARRIER_SUPPLIER_SHIPMENTS", "XCARRIER_SUPPLIER_PACKAGE_MASTER",
                                      "XCARRIER_SUPPLIER_PACKINGITEMS_MASTER", "XCARRIER_EDI_BATCH_STANDARD" })
            Execute("DELETE FROM " + table);
        // The log is emptied, not removed, so Calls() can still read it when a job makes no call.
        File.WriteAllText(CallsLog, "");
        // File.Delete does nothing when the file is absent, so a file found after a run was
        // written by that run.
        File.Delete(ExceptionFile);
    }

    [Fact]
    public void BatchInvoiceSendsTheShippedLinesOfAScannedBatchAndMarksThem()
    {
        Execute("INSERT INTO XCARRIER_SUPPLIER_SHIPMENTS (SHIPPING_NUM, DELIVERY_NUM, TRACKING_NUMBER, MANIFEST_ID, SHIPMENT_STATUS, SHIP_DATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                "S1", "PO-10", "1Z001", "M1", "Shipped", Today);
        // B1 holds two Shipped lines and one Open line. Only the Shipped ones are expected in the
        // invoice and tracking requests and get MANIFESTEDUP in HTSCODE.
        AddBatchLine("B1", "PO-10", "MAT-1", "10", "2", "1Z001", "Shipped", Today);
        AddBatchLine("B1", "PO-10", "MAT-2", "20", "3", "1Z001", "Shipped", Today);
        AddBatchLine("B1", "PO-10", "MAT-3", "30", "1", "1Z001", "Open", Today);
        // A Shipped line of another batch, dated eight days back, expected to be neither sent nor
        // marked.
        AddBatchLine("B0", "PO-10", "MAT-4", "40", "1", "1Z001", "Shipped", DateTime.Today.AddDays(-8));

        new Batch_EOD().CreateBatchPurchaseInvoiceNew();

        var calls = Calls();
        // Both B1 lines go out together: one invoice request with two lines, then one tracking
        // request.
        Assert.Equal(new[] { "ZPW_PIHBT", "ZPW_INBTRK" }, calls.Select(c => c.publicName));
        // The lines are sorted because their order within a request is not asserted.
        Assert.Equal(new[] { "PO-10|MAT-1|10|2", "PO-10|MAT-2|20|3" },
                     calls[0].lines.Select(l => $"{l["ZPOHNUM"]}|{l["ZITMREF"]}|{l["ZITMLIN"]}|{l["ZITMQTY"]}").OrderBy(s => s));
        Assert.Equal(new[] { "MAT-1 1Z001", "MAT-2 1Z001" }, calls[1].lines.Select(l => l["ZITMREF"] + " " + l["ZTRACKCODE"]).OrderBy(s => s));
        // The unmarked rows read back as "MAT-3 " and "MAT-4 ", because a NULL HTSCODE joins as
        // empty text.
        Assert.Equal(new[] { "MAT-1 MANIFESTEDUP", "MAT-2 MANIFESTEDUP", "MAT-3 ", "MAT-4 " },
                     Rows("SELECT MATERIALID, HTSCODE FROM XCARRIER_SUPPLIER_BATCH_SHIPMENTS ORDER BY MATERIALID"));
    }

    [Fact]
    public void BatchInvoiceGoesOnToTheNextBatchWhenTheServiceRefusesOne()
    {
        AddShipment("S1", "PO-10", "1Z001");
        // The request goes out with the & as it is, and the service refuses it.
        AddBatchLine("B1", "PO-10", "M&S-1", "10", "2", "1Z001", "Shipped", Today);
        // B2 is a separate batch, so its request is still sent after B1 is refused.
        AddBatchLine("B2", "PO-10", "MAT-2", "20", "3", "1Z001", "Shipped", Today);

        new Batch_EOD().CreateBatchPurchaseInvoiceNew();

        // Only one pair of calls is logged and only MAT-2 is marked, so the refused batch leaves
        // neither a logged call nor a mark.
        Assert.Equal(new[] { "ZPW_PIHBT", "ZPW_INBTRK" }, Calls().Select(c => c.publicName));
        Assert.Equal(new[] { "M&S-1 ", "MAT-2 MANIFESTEDUP" }, Rows("SELECT MATERIALID, HTSCODE FROM XCARRIER_SUPPLIER_BATCH_SHIPMENTS ORDER BY MATERIALID"));
        // A refusal by the service is expected to leave no exception file, unlike the failed mark
        // in the next test.
        Assert.False(File.Exists(ExceptionFile));
    }

    [Fact]
    public void BatchInvoiceKeepsTheErrorOfAMarkThatFails()
    {
        AddShipment("S1", "PO-10", "1Z001");
        AddBatchLine("B1", "PO-10", "MAT-1", "10", "2", "1Z001", "Shipped", Today);
        // Another session holds the lines; the step's UPDATE waits for them and is cancelled.
        var holder = Connect();
        holder.Open();
        // SHARE mode lets reads through but blocks writes, so the job can still select and send
        // the line while its UPDATE waits.
        new SqlCommand("BEGIN; LOCK TABLE XCARRIER_SUPPLIER_BATCH_SHIPMENTS IN SHARE MODE", holder).ExecuteNonQuery();
        // Polls every 100 ms, for about 10 s at most, until a backend is waiting on a lock, then
        // cancels it. Rows returns one row per cancelled backend, which ends the loop.
        var cancel = Task.Run(() =>
        {
            for (int i = 0; i < 100 && !Rows("SELECT pg_cancel_backend(pid) FROM pg_stat_activity WHERE wait_event_type = 'Lock'").Any(); i++)
                Thread.Sleep(100);
        });

        // The job runs on this thread while the task cancels its waiting UPDATE.
        new Batch_EOD().CreateBatchPurchaseInvoiceNew();
        // Waiting here keeps the polling task from outliving the test.
        cancel.Wait();
        // Releasing the lock lets the next test's cleanup DELETE run without blocking.
        new SqlCommand("ROLLBACK", holder).ExecuteNonQuery();
        holder.Close();

        Assert.Equal(new[] { "ZPW_PIHBT", "ZPW_INBTRK" }, Calls().Select(c => c.publicName));
        // The cancelled UPDATE leaves the line unmarked, even though both calls went out.
        Assert.Equal(new[] { "MAT-1 " }, Rows("SELECT MATERIALID, HTSCODE FROM XCARRIER_SUPPLIER_BATCH_SHIPMENTS"));
        // This is PostgreSQL's message for a cancelled statement, which the step writes to the
        // exception file.
        Assert.Contains("canceling statement", File.ReadAllText(ExceptionFile));
    }

    [Fact]
    public void GroupedInvoiceSumsTheShipmentsItemsAndSendsItsPackagesTracking()
    {
        AddShipment("S1", "PO-20", "1Z100");
        AddPackage("S1", "HU1", "1Z101", ("ITM-A", "1", 2), ("ITM-B", "2", 1));
        AddPackage("S1", "HU2", "1Z102", ("ITM-A", "1", 3));

        new Batch_EOD().CreatePurchaseInvoiceUPdatedByGroup();

        var calls = Calls();
        Assert.Equal(new[] { "ZPWUPD", "ZPWPOTRACK" }, calls.Select(c => c.publicName));
        // The assertion shows that each line's ZBPRVCR carries its PO number.
        Assert.Equal(new[] { "PO-20|ITM-A|1|5|PO-20", "PO-20|ITM-B|2|1|PO-20" },
                     calls[0].lines.Select(l => $"{l["ZPOHNUM"]}|{l["ZITMREF"]}|{l["ZITMLIN"]}|{l["ZITMQTY"]}|{l["ZBPRVCR"]}").OrderBy(s => s));
        // Tracking is sent per package, for 1Z101 and 1Z102, not for the shipment's own 1Z100.
        Assert.Equal(new[] { "1Z101", "1Z102" }, calls[1].lines.Select(l => l["ZTRACKCODE"]).OrderBy(s => s));
        // The shipment's mark is written to its LATITUDE column.
        Assert.Equal(new[] { "S1 MANIFESTEDUP" }, Rows("SELECT SHIPPING_NUM, LATITUDE FROM XCARRIER_SUPPLIER_SHIPMENTS"));
    }

    [Fact]
    public void GroupedInvoiceGoesOnPastAShipmentWithoutPackages()
    {
        // S0 has no packages, and S1 is still expected to be invoiced.
        AddShipment("S0", "PO-21", "1Z110");
        AddShipment("S1", "PO-20", "1Z100");
        AddPackage("S1", "HU1", "1Z101", ("ITM-A", "1", 2));

        new Batch_EOD().CreatePurchaseInvoiceUPdatedByGroup();

        // Only S1's calls appear: S0 sends nothing, stays unmarked and leaves no exception file.
        Assert.Equal(new[] { "ZPWUPD", "ZPWPOTRACK" }, Calls().Select(c => c.publicName));
        Assert.Equal(new[] { "S0 ", "S1 MANIFESTEDUP" }, Rows("SELECT SHIPPING_NUM, LATITUDE FROM XCARRIER_SUPPLIER_SHIPMENTS ORDER BY SHIPPING_NUM"));
        Assert.False(File.Exists(ExceptionFile));
    }

    [Fact]
    public void GroupedInvoiceTakesAnAutoItemFromTheOrderInTheErp()
    {
        // PO-1001 is an order of stubs/webservice/orders.xml: item ITM-100, line 1000, quantity 10.
        AddShipment("S1", "PO-1001", "1Z200");
        AddPackage("S1", "HU1", "1Z201", ("Auto", "0", 1));

        new Batch_EOD().CreatePurchaseInvoiceUPdatedByGroup();

        var calls = Calls();
        Assert.Equal(new[] { "ZPWPODET", "ZPWUPD", "ZPWPOTRACK" }, calls.Select(c => c.publicName));
        Assert.Equal("PO-1001", calls[0].lines.Single()["ZPO"]);
        var line = calls[1].lines.Single();
        Assert.Equal("ITM-100|1000|10", $"{line["ZITMREF"]}|{line["ZITMLIN"]}|{line["ZITMQTY"]}");
        Assert.Equal("1000", calls[2].lines.Single()["ZPOPLIN"]);
    }

    [Fact]
    public void EdiBatchInvoiceIsAnUpdateWithAnInvoiceNumberAndANewInvoiceWithout()
    {
        // EB1 has an invoice number and EB2 an empty one, so they take different paths.
        AddEdiRow("EB1", "PO-30", "INV-30", "ITM-C", "1", "4", "1Z301");
        AddEdiRow("EB2", "PO-31", "", "ITM-D", "2", "5", "1Z302");

        new Batch_EOD().CreateBatchPurchaseInvoiceEDI();

        var calls = Calls();
        var update = calls.Single(c => c.publicName == "ZPWUPD").lines.Single();
        Assert.Equal("PO-30|ITM-C|1|4|INV-30", $"{update["ZPOHNUM"]}|{update["ZITMREF"]}|{update["ZITMLIN"]}|{update["ZITMQTY"]}|{update["ZBPRVCR"]}");
        var created = calls.Single(c => c.publicName == "ZPW_PIHBT").lines.Single();
        Assert.Equal("PO-31|ITM-D", created["ZPOHNUM"] + "|" + created["ZITMREF"]);
        // The new invoice's line has no ZBPRVCR field at all, rather than an empty one.
        Assert.False(created.ContainsKey("ZBPRVCR"));
        // Each row gets its own tracking call, and each call holds a single line.
        Assert.Equal(new[] { "1Z301", "1Z302" }, calls.Where(c => c.publicName == "ZPW_INBTRK").Select(c => c.lines.Single()["ZTRACKCODE"]).OrderBy(s => s));
        // PIStatus reads back as True for both rows after the run.
        Assert.Equal(new[] { "EB1 True", "EB2 True" }, Rows("SELECT BatchNo, PIStatus FROM XCARRIER_EDI_BATCH_STANDARD ORDER BY BatchNo"));
    }

    [Fact]
    public void EdiOrderInvoiceIsSentOnce()
    {
        // Both rows share PO-40 and INV-40 and have no batch number.
        AddEdiRow(null, "PO-40", "INV-40", "ITM-E", "1", "6", "1Z401");
        AddEdiRow(null, "PO-40", "INV-40", "ITM-F", "2", "7", "1Z402");

        new Batch_EOD().CreatePurchaseInvoicebyEDI();
        // The second run is expected to add no calls, since both rows already show PIStatus True
        // after the first.
        new Batch_EOD().CreatePurchaseInvoicebyEDI();

        var calls = Calls();
        // Both items go out in one update request, followed by one tracking request.
        Assert.Equal(new[] { "ZPWUPD", "ZPWPOTRACK" }, calls.Select(c => c.publicName));
        Assert.Equal(new[] { "ITM-E|1|6|INV-40", "ITM-F|2|7|INV-40" },
                     calls[0].lines.Select(l => $"{l["ZITMREF"]}|{l["ZITMLIN"]}|{l["ZITMQTY"]}|{l["ZBPRVCR"]}").OrderBy(s => s));
        Assert.Equal(new[] { "1Z401", "1Z402" }, calls[1].lines.Select(l => l["ZTRACKCODE"]).OrderBy(s => s));
        Assert.Equal(new[] { "PO-40 True", "PO-40 True" }, Rows("SELECT PONo, PIStatus FROM XCARRIER_EDI_BATCH_STANDARD"));
    }

    [Fact]
    public void InvoicePerShipmentSendsALineForEachPackedItem()
    {
        AddShipment("S1", "PO-50", "1Z500");
        // These are the same packages as in the grouped test, but each packed item is its own line
        // here, so ITM-A appears twice, with 2 and with 3.
        AddPackage("S1", "HU1", "1Z501", ("ITM-A", "1", 2), ("ITM-B", "2", 1));
        AddPackage("S1", "HU2", "1Z502", ("ITM-A", "1", 3));

        new Batch_EOD().CreatePurchaseInvoiceNew();

        var calls = Calls();
        Assert.Equal(new[] { "ZPWPIH", "ZPWPOTRACK" }, calls.Select(c => c.publicName));
        Assert.Equal(new[] { "PO-50|ITM-A|1|2", "PO-50|ITM-A|1|3", "PO-50|ITM-B|2|1" },
                     calls[0].lines.Select(l => $"{l["ZPOHNUM"]}|{l["ZITMREF"]}|{l["ZITMLIN"]}|{l["ZITMQTY"]}").OrderBy(s => s));
        // Each tracking line pairs an item with the tracking number of the package that holds it.
        Assert.Equal(new[] { "ITM-A 1Z501", "ITM-A 1Z502", "ITM-B 1Z501" }, calls[1].lines.Select(l => l["ZITMREF"] + " " + l["ZTRACKCODE"]).OrderBy(s => s));
        Assert.Equal(new[] { "S1 MANIFESTEDUP" }, Rows("SELECT SHIPPING_NUM, LATITUDE FROM XCARRIER_SUPPLIER_SHIPMENTS"));
    }

    /// <summary>
    /// Every line gets ECS1 as ECS_SHIPPINGNO, and the item's line number is stored in
    /// SHIPTOADDRESSLINE3.
    /// </summary>
    static void AddBatchLine(string batch, string po, string material, string line, string qty, string tracking, string status, DateTime shipDate) =>
        Execute("INSERT INTO XCARRIER_SUPPLIER_BATCH_SHIPMENTS (SCANNEDBATCHID, REQUESTNO, MATERIALID, SHIPTOADDRESSLINE3, QTY, TRACKING_NO, ECS_SHIPPINGNO, STATUS, SHIPDATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                batch, po, material, line, qty, tracking, "ECS1", status, shipDate);

    /// <summary>
    /// Every shipment gets manifest M1, status Shipped and Today as its ship date.
    /// </summary>
    static void AddShipment(string shipping, string delivery, string tracking) =>
        Execute("INSERT INTO XCARRIER_SUPPLIER_SHIPMENTS (SHIPPING_NUM, DELIVERY_NUM, TRACKING_NUMBER, MANIFEST_ID, SHIPMENT_STATUS, SHIP_DATE) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                shipping, delivery, tracking, "M1", "Shipped", Today);

    /// <summary>
    /// Inserts one package row, then one packing-item row per tuple: PRODUCT_NUM holds the order
    /// line and PARTIAL_QUANTITY the quantity.
    /// </summary>
    static void AddPackage(string shipping, string handlingUnit, string tracking, params (string item, string line, decimal qty)[] items)
    {
        Execute("INSERT INTO XCARRIER_SUPPLIER_PACKAGE_MASTER (HANDLING_UNIT, SHIPPING_NUM, TRACKING_NUM) VALUES (@p0, @p1, @p2)", handlingUnit, shipping, tracking);
        foreach (var (item, line, qty) in items)
            Execute("INSERT INTO XCARRIER_SUPPLIER_PACKINGITEMS_MASTER (HANDLING_UNIT, ITEMNUM, PRODUCT_NUM, PARTIAL_QUANTITY) VALUES (@p0, @p1, @p2, @p3)",
                    handlingUnit, item, line, qty);
    }

    static void AddEdiRow(string batch, string po, string invoice, string item, string line, string qty, string tracking) =>
        Execute("INSERT INTO XCARRIER_EDI_BATCH_STANDARD (BatchNo, PONo, InvoiceNo, ItemNo, Line_No, Quantity, TrackingNo) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                batch, po, invoice, item, line, qty, tracking);

    /// <summary>
    /// Only builds the connection; each caller opens and closes it, and the lock holder keeps its
    /// own open.
    /// </summary>
    static SqlConnection Connect() => new SqlConnection(ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString);

    static void Execute(string sql, params object[] values)
    {
        var connection = Connect();
        var command = new SqlCommand(sql, connection);
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
        connection.Open();
        command.ExecuteNonQuery();
        connection.Close();
    }

    static IEnumerable<string> Rows(string sql)
    {
        var data = new DataSet();
        // Fill opens and closes the connection itself, and only the first result table is read.
        new SqlDataAdapter(sql, Connect()).Fill(data);
        // Each row becomes its columns joined by single spaces, with NULL as empty text, so an
        // unmarked line reads "MAT-3 ".
        return data.Tables[0].Rows.Cast<DataRow>().Select(r => string.Join(" ", r.ItemArray));
    }

    /// <summary>
    /// Each line of the log is parsed as one JSON object.
    /// </summary>
    static List<Call> Calls() => File.ReadAllLines(CallsLog).Select(l => JsonSerializer.Deserialize<Call>(l)).ToList();

    internal static string Root()
    {
        var dir = AppContext.BaseDirectory;
        // Climbs one directory at a time until it reaches a folder that contains stubs.
        while (!Directory.Exists(Path.Combine(dir, "stubs")))
            dir = Path.GetDirectoryName(dir);
        return dir;
    }
}
