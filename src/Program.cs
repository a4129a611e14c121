/*
 * Calls four Batch_EOD methods in a fixed order on one instance, so any state it holds carries
 * from call to call.
 */
namespace BATCHSHIPMENTS_EOD
{
    class Program
    {
        static void Main(string[] args)
        {
            Batch_EOD pro = new Batch_EOD();
            pro.CreateBatchPurchaseInvoiceNew();

            pro.CreatePurchaseInvoiceUPdatedByGroup();

            pro.CreateBatchPurchaseInvoiceEDI();

            pro.CreatePurchaseInvoicebyEDI();
        }
    }
}
