/*
 * Sends one failure mail through MailCustomer and reads the single new file in the mail server's
 * maildir. It checks the sender, the recipient, a subject built from the batch number, the HTML
 * content type, and the error text shown in bold.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BATCHSHIPMENTS_EOD;
using Xunit;

// MailCustomer against the mail server that stubs/start starts (aiosmtpd on localhost:2525, STARTTLS).
public class MailTests
{
    [Fact]
    public void MailCustomerSendsTheFailureMailOfABatch()
    {
        var inbox = Path.Combine(JobTests.Root(), "stubs", "mail", "maildir", "new");
        // Files already in the inbox are set aside, so leftovers from earlier runs are not
        // counted.
        var before = Directory.GetFiles(inbox);

        new Batch_EOD().MailCustomer("ZPWUPD refused the order", "localhost", "2525", "", "", "B-77");

        var message = File.ReadAllText(Directory.GetFiles(inbox).Except(before).Single());
        // The HTML body comes quoted-printable.
        message = Regex.Replace(Regex.Replace(message, "=\r?\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToInt32(m.Groups[1].Value, 16)).ToString());
        Assert.Contains("From: \"xCarrier Email Notification\" <notifications@mailer.example>", message);
        Assert.Contains("To: orders@customer.example", message);
        Assert.Contains("Subject: Purchase Invoice Creation Failure for Batch#B-77", message);
        Assert.Contains("text/html", message);
        Assert.Contains("<b>ZPWUPD refused the order</b>", message);
    }
}
