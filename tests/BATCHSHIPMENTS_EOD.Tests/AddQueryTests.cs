/*
 * Checks that addquery appends the request it is given to its log file, with the content of the
 * password element replaced by asterisks.
 */
using System.IO;
using BATCHSHIPMENTS_EOD;
using Xunit;

public class AddQueryTests
{
    [Fact]
    public void AddQueryAppendsTheRequestWithItsPasswordMasked()
    {
        const string log = @"C:\Quabenix\PurchaseInvoice\1.txt";
        // The file is deleted first, so the assertions only see what this one call appended.
        File.Delete(log);

        new Batch_EOD().addquery("<codeUser>WSVC</codeUser><password xsi:type=\"xsd:string\">secret</password><poolAlias>PROD</poolAlias>");

        var text = File.ReadAllText(log);
        Assert.Contains("<codeUser>WSVC</codeUser><password xsi:type=\"xsd:string\">*****</password><poolAlias>PROD</poolAlias>", text);
        Assert.DoesNotContain("secret", text);
    }
}
