using System;
using System.IO;
using System.Data;
using System.Xml;
using System.Data.SqlClient;
using System.Net.Mail;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;


namespace BATCHSHIPMENTS_EOD
{

    /// <summary>
    /// Keeps no connection, request or response between calls. The instance state that matters is
    /// the three strLine fields, which GETPO_InboundSAGE writes and
    /// CreatePurchaseInvoiceUPdatedByGroup reads, so two calls running at once on one instance
    /// would share those fields.
    /// </summary>
    public class Batch_EOD
    {
 
        /// <summary>
        /// Deletes each of ten characters (&amp; &lt; &gt; " ' ! % * ^ #) outright instead of
        /// escaping them, and keeps every other character, spaces included. For example, "A&amp;B
        /// #1" loses the ampersand and the hash and comes back as "AB 1". Nothing here catches
        /// errors, so a null argument makes the first Replace throw NullReferenceException to the
        /// caller.
        /// </summary>
        public string removespecialcharacters(string strvalue)
        {
            string strout="" ;
            strout = strvalue;
            strout=strout.Replace("&","");
            strout=strout.Replace("<","");
            strout=strout.Replace(">","");
            strout=strout.Replace("\"","");
            strout=strout.Replace("'","");
            strout=strout.Replace("!","");
            strout=strout.Replace("%","");
            strout=strout.Replace("*","");
            strout=strout.Replace("^","");
            strout=strout.Replace("#","");
            return strout ;
        }
        public System.Xml.XmlDocument myXML = new System.Xml.XmlDocument();
        /// <summary>
        /// Holds the item value (child 2) of the last LIN row parsed by GETPO_InboundSAGE.
        /// CreatePurchaseInvoiceUPdatedByGroup clears all three strLine fields before each shipment
        /// and copies them into the line it writes for an "Auto" item.
        /// </summary>
        public string strLineItem = "";
        /// <summary>
        /// Holds child 13 of the last LIN row, the same value GETPO_InboundSAGE writes as
        /// SERIAL_NUM. It is sent as ZITMLIN in the create request and as ZPOPLIN in the tracking
        /// request.
        /// </summary>
        public string strLineNo = "";
        /// <summary>
        /// Holds child 4 of the last LIN row, the value written as TOTAL_QTY rather than the
        /// QUANTITY child. It is sent as ZITMQTY and ZTDLQTY.
        /// </summary>
        public string strLineQty = "";
        /// <summary>
        /// Prepares a value for XML element text: it entity-escapes the five XML special
        /// characters, then deletes parentheses and hyphens and trims surrounding whitespace. For
        /// example, "Bolt (M6) - 10" becomes "Bolt M6  10" with two spaces, because the hyphen is
        /// removed but the spaces around it stay. A null argument throws inside the try, and the
        /// catch returns that same null; string concatenation at the call sites then turns it into
        /// an empty element.
        /// </summary>
        public string ReplaceSpecialCharacters(string TempString)
        {
            try
            {
                // The ampersand has to be replaced first. Done later, it would also catch the & of
                // the entities added by the next lines, so "<" would end up as "&amp;lt;" instead
                // of "&lt;".
                TempString = TempString.Replace("&", "&amp;");
                TempString = TempString.Replace("<", "&lt;");
                TempString = TempString.Replace(">", "&gt;");
                TempString = TempString.Replace("\"", "&quot;");
                TempString = TempString.Replace("'", "&apos;");
                // Unlike the five replacements above, these three remove the character instead of
                // escaping it, so the output is no longer the same text once unescaped.
                TempString = TempString.Replace("(", "");
                TempString = TempString.Replace(")", "");
                TempString = TempString.Replace("-", "");

                //Return the String back to Caller
               
                TempString = TempString.Trim();
                return TempString;
            }
            catch (Exception ex)
            {
                //If Any Error Occurs, Return the string
                return TempString;
            }
        }
        /// <summary>
        /// Asks the web service (public name ZPWPODET) for the lines of purchase order PO and turns
        /// the RESULT/TAB/LIN rows of the reply into a Response/ITEM document with one CONFITEM per
        /// line. As a side effect, it leaves the last line's item, number and quantity in the
        /// strLine fields. It returns "" when there is no usable reply or no LIN rows. On any later
        /// exception it returns the part of the Response string built so far.
        /// </summary>
        private string GETPO_InboundSAGE(string PO, string ACTION)
        {
            // Declared outside the try so the catch can return the partial document. It stays ""
            // if the failure comes before the first CONFITEM is appended.
            string po = "";

            try
            {
                string JobXml5 = "";
                JobXml5 = "";
                // The envelope is built by string concatenation. PO is placed verbatim as the text
                // of the ZPO field inside the CDATA PARAM block, so the service receives its
                // parameters as one string.
                JobXml5 += "<soapenv:Envelope xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\" xmlns:soapenv=\"http://schemas.xmlsoap.org/soap/envelope/\" xmlns:wss=\"http://www.adonix.com/WSS\">";
                JobXml5 += "<soapenv:Header/>";
                JobXml5 += "<soapenv:Body>";
                JobXml5 += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">";
                JobXml5 += "<callContext xsi:type=\"wss:CAdxCallContext\">";


                // This request authenticates twice: through codeUser and password in the call
                // context, and through the HTTP Basic header added further down. Both use the same
                // admin account and pool alias PROD.
                JobXml5 += "<codeUser xsi:type=\"xsd:string\">admin</codeUser>";
                JobXml5 += "<password xsi:type=\"xsd:string\">YOUR_ADMIN_PASSWORD</password>";
                JobXml5 += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>";
                JobXml5 += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>";
                JobXml5 += "<poolId xsi:type=\"xsd:string\"></poolId>";
                JobXml5 += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>";
                JobXml5 += "</callContext>";
                // publicName picks the server-side service to run. inputXml carries the PARAM
                // block as CDATA text rather than as nested XML elements.
                JobXml5 += "<publicName xsi:type=\"xsd:string\">ZPWPODET</publicName>";
                JobXml5 += "<inputXml xsi:type=\"xsd:string\"><![CDATA[<PARAM>";

                JobXml5 += "<FLD NAME=\"ZPO\">" + PO + "</FLD>";


                JobXml5 += "</PARAM> ]]>";
                JobXml5 += "</inputXml>";


                JobXml5 += "</wss:run>";
                JobXml5 += "</soapenv:Body>";
                JobXml5 += "</soapenv:Envelope>";

                // Each call overwrites the same request file, so only the latest request stays on
                // disk. If the folder is missing, the constructor throws and the outer catch
                // returns "".
                StreamWriter sw = new StreamWriter("C:\\Quabenix\\BackUp\\Inbound Request.XML");
                using (sw)
                {
                    sw.Write(JobXml5);
                }
                String result = "";

                string username = "admin";
                string password = "YOUR_ADMIN_PASSWORD";
                // The endpoint comes from the WebServiceUrl app setting. If that setting is
                // absent, WebRequest.Create receives null and throws, which also ends in the outer
                // catch with an empty result.
                System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);

                // The Basic credential is the Base64 form of user, colon and password, taken as
                // ISO-8859-1 bytes. Together with PreAuthenticate, the explicit header goes out
                // with the first request instead of waiting for a challenge.
                string encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));

                req11.Headers.Add("soapAction", "\"");
                req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                req11.PreAuthenticate = true;
                req11.Method = "POST";
                // The body is sent as UTF-8 bytes below, matching the charset declared here.
                req11.ContentType = "text/xml;charset=UTF-8";

                // A failure to open or write the request stream is ignored here. The method goes
                // on to GetResponse regardless, and any failure there is recorded.
                try
                {
                    Stream newStream = req11.GetRequestStream();
                    byte[] bytes2 = Encoding.UTF8.GetBytes(JobXml5);
                    newStream.Write(bytes2, 0, bytes2.Length);
                    newStream.Close();
                }
                catch (Exception ex)
                {
                }

                System.Net.HttpWebResponse resp = null;
                try
                {
                    // GetResponse throws WebException for timeouts, refused connections and
                    // non-success status codes. In those cases resp stays null and only the
                    // exception message is kept, written over testresp.xml.
                    resp = (System.Net.HttpWebResponse)req11.GetResponse();
                }
                catch (Exception ex)
                {
                    sw = new StreamWriter("C:\\Quabenix\\BackUp\\testresp.xml");
                    using (sw)
                    {
                        sw.Write(ex.Message);
                    }
                }
                // Only a 200 reply is parsed. On any other path result stays "", so data.Load
                // below throws for lack of a root element and control reaches the outer catch
                // while po is still "".
                if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                {

                    Stream getResponse = resp.GetResponseStream();
                    StreamReader readStream = new StreamReader(getResponse);
                    String userreturnvalue = readStream.ReadToEnd();
                    // The response is closed once its body has been read in full, and a copy of
                    // the raw body is written over InboundResponse.xml.
                    resp.Close();
                    sw = new StreamWriter("C:\\Quabenix\\BackUp\\InboundResponse.xml");
                    using (sw)
                    {
                        sw.Write(userreturnvalue);
                    }
                    XmlDocument xDoc = new XmlDocument();
                    xDoc.LoadXml(userreturnvalue.ToString());
                    // The SOAP reply carries the service's own XML as the text of the first
                    // resultXml element. If no such element exists, the [0] index yields null and
                    // InnerText throws into the outer catch.
                    result = xDoc.GetElementsByTagName("resultXml")[0].InnerText;
                }

                System.Xml.XmlDocument data = new System.Xml.XmlDocument();
                // That text is parsed again as a document of its own, whose root element the XPath
                // queries below expect to be RESULT.
                System.Xml.XmlTextReader reader = new System.Xml.XmlTextReader(new System.IO.StringReader(result));

                data.Load(reader);
                // Each LIN row's FLD children are read by position, not by name, so the field
                // order in the reply decides which value lands in which output element.
                XmlNodeList ndlist = data.SelectNodes("RESULT/TAB/LIN");
                if (ndlist.Count > 0)
                {
                    // Header fields from RESULT/GRP/FLD, also read by position. Only entry 14 is
                    // used, and its value is repeated as INV_AMT on every CONFITEM.
                    XmlNodeList ndlist2 = data.SelectNodes("RESULT/GRP/FLD");

                    po += "<Response>";
                    po += "<ITEM>";
                    // The fields are cleared only when lines were found. When the reply has no LIN
                    // rows, they keep whatever they held before the call.
                    strLineItem = "";
                    strLineNo = "";
                    strLineQty = "";
                    // Example: a reply with two LIN rows appends two CONFITEM elements, and the
                    // strLine fields end up holding children 2, 13 and 4 of the second row.
                    for (int j = 0; j < ndlist.Count; j++)
                    {
                        po += "<CONFITEM>";
                        // PO_ITEM is copied as raw InnerXml, while every other element passes
                        // through ReplaceSpecialCharacters first.
                        po += "<PO_ITEM>" + ndlist[j].ChildNodes[2].InnerXml + "</PO_ITEM>";
                        po += "<SHORT_TEXT>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[3].InnerXml) + "</SHORT_TEXT>";
                        po += "<TOTAL_QTY>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[4].InnerXml) + "</TOTAL_QTY>";
                        // QUANTITY and DELIVERY_QTY are both filled from child 5 of the row.
                        po += "<QUANTITY>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[5].InnerXml) + "</QUANTITY>";
                        po += "<DELIVERY_QTY>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[5].InnerXml) + "</DELIVERY_QTY>";
                        po += "<ITEM_WEIGHT>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[8].InnerXml) + "</ITEM_WEIGHT>";
                        po += "<SUPPLIER_ID>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[1].InnerXml) + "</SUPPLIER_ID>";
                        po += "<NET_PRICE>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[11].InnerXml) + "</NET_PRICE>";
                        // ChildNodes[0] is the text node under that FLD, and Value is its text. An
                        // empty FLD has no child node, so the index gives null, .Value throws, and
                        // the catch returns the CONFITEMs built so far.
                        po += "<INV_AMT>" + ReplaceSpecialCharacters(ndlist2[14].ChildNodes[0].Value) + "</INV_AMT>";
                        po += "<SERIAL_NUM>" + ReplaceSpecialCharacters(ndlist[j].ChildNodes[13].InnerXml) + "</SERIAL_NUM>";
                        po += "</CONFITEM>";
                        // These are overwritten on every pass, so after the loop the three fields
                        // describe the last line only.
                        strLineItem = ndlist[j].ChildNodes[2].InnerXml;
                        strLineNo = ndlist[j].ChildNodes[13].InnerXml;
                        strLineQty = ndlist[j].ChildNodes[4].InnerXml;
                    }
                    po += "</ITEM>";
                    po += "</Response>";
                    return po;
                }
                else
                    return "";
            }
            catch (Exception ex)
            {
                // Any exception lands here, including indexing a LIN with fewer children than the
                // positions read above. The elements appended so far are returned, which may be an
                // unclosed fragment.
                return po;
            }
        }
        /// <summary>
        /// Appends one log entry to a fixed text file: a newline, a rule of asterisks, another
        /// newline, then the text. Before writing, the content of every password element is
        /// replaced by five asterisks, so &lt;password a="b"&gt;x&lt;/password&gt; is logged as
        /// &lt;password a="b"&gt;*****&lt;/password&gt;. A null argument is logged as an empty
        /// entry, any I/O failure is swallowed, and the return value is always "".
        /// </summary>
        public string addquery(string query)
        {
            try
            {
                string path1 = @"C:\Quabenix\PurchaseInvoice\1.txt";
                // The lazy .*? stops at the first closing tag it meets, so two password elements
                // in one request are masked separately while the attributes of the opening tag
                // stay in the log.
                query = Regex.Replace(query ?? "", "(<password[^>]*>).*?(</password>)", "$1*****$2");
                // The true argument appends to the file and creates it when it does not exist yet.
                using (StreamWriter writer = new StreamWriter(path1, true))
                {
                    writer.WriteLine(Environment.NewLine + "************************************************************************" + Environment.NewLine + query);
                    writer.Close();
                }
            }
            catch (Exception ex)
            {
            }
            return "";
        }

        /// <summary>
        /// Sends an HTML alert whose subject names the batch and whose body shows strException in
        /// bold. It goes through the SMTP host SMTPServer on the numeric Port, with SSL and fixed
        /// credentials. FromMail and ToMail are overwritten before use, so the caller's values for
        /// them have no effect. Port is parsed before the try, so a non-numeric value throws
        /// FormatException to the caller, while any failure inside Send is swallowed.
        /// </summary>
        public void MailCustomer(string strException, string SMTPServer, string Port, string FromMail, string ToMail, string batch)
        {
            string strBody = "";

            FromMail = "notifications@mailer.example";
            MailAddress fromAddress = new MailAddress(FromMail, "xCarrier Email Notification");
            MailMessage eMail = new MailMessage();

            eMail.From = fromAddress;

            ToMail = "orders@customer.example";
            eMail.To.Add(ToMail);
            // For a batch argument of "B7", the subject reads "Purchase Invoice Creation Failure
            // for Batch#B7".
            eMail.Subject = "Purchase Invoice Creation Failure for Batch#" + batch;
            eMail.Priority = MailPriority.High;

            // The body is a small HTML fragment, the message in bold followed by two line breaks.
            // IsBodyHtml below makes mail clients render it as HTML rather than as plain text.
            strBody = "<html><font size='2' face='verdana'>";

            strBody = strBody + "<b>" + strException + "</b><br />";

            strBody += "<br />";
            strBody += "<br />";
            strBody += "<font></html>";
            eMail.Body = strBody;
            eMail.IsBodyHtml = true;

            SmtpClient smtpClient = new SmtpClient();
            // Default credentials are switched off so that the NetworkCredential assigned below is
            // the one presented to the server.
            smtpClient.UseDefaultCredentials = false;
            smtpClient.Host = SMTPServer;


            NetworkCredential SMTPUserInfo = new NetworkCredential();
            SMTPUserInfo.UserName = "notifications@mailer.example";
            SMTPUserInfo.Password = "YOUR_SMTP_PASSWORD";
            // Convert.ToInt32 turns a null Port into 0, which the SmtpClient Port setter rejects
            // with ArgumentOutOfRangeException before any connection is tried.
            smtpClient.Port = Convert.ToInt32(Port);
            smtpClient.EnableSsl = true;
            smtpClient.Credentials = SMTPUserInfo;


            try
            {
                // Send failures are discarded without any log or file, including connection, TLS
                // and authentication errors.
                smtpClient.Send(eMail);

            }
            catch (Exception ex)
            {

            }
        }

        /// <summary>
        /// Creates purchase invoices batch by batch from XCARRIER_SUPPLIER_BATCH_SHIPMENTS. For
        /// each scanned batch with shipments in the last seven days, it sends the batch's
        /// qualifying rows to ZPW_PIHBT. After an HTTP 200 reply, it flags each row with
        /// HTSCODE='MANIFESTEDUP' and sends the same rows with their tracking numbers to
        /// ZPW_INBTRK. Rows whose invoice call fails keep a null HTSCODE, and the next run picks
        /// them up again while their ship date is still inside the window.
        /// </summary>
        public void CreateBatchPurchaseInvoiceNew()
        {
            try
            {
                string bodyreq = "";
                // The window runs from midnight six days ago to 23:59:59 today, seven calendar
                // days in all; for example, a run on a Wednesday starts from the previous
                // Thursday. Both ends are formatted as yyyy-MM-dd and spliced into the SQL text as
                // literal strings.
                DateTime day = DateTime.Today.AddDays(-6);
                var startday = day.ToString("yyyy-MM-dd");
                string starttime = "00:00:00";
                string endtime = "23:59:59";
                // DateTime.Now.Date and DateTime.Today give the same calendar day, so currentday
                // is today's date.
                DateTime now = DateTime.Now.Date;
                var currentday = now.ToString("yyyy-MM-dd");
                DataSet command3 = new DataSet();
                string queryupdate = "";
                try
                {
                    // Two connections share one connection string. The adapters use
                    // mySqlConnection3, which Fill opens and closes itself, while con3 is opened
                    // and closed around each UPDATE.
                    string connectionstring3dup = System.Configuration.ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString;
                    SqlConnection mySqlConnection3 = new SqlConnection(connectionstring3dup);
                    SqlConnection con3 = new SqlConnection(connectionstring3dup);

                    // Returns one row per distinct batch id with any shipment in the window,
                    // whatever its status. The per-batch query below narrows this down to the rows
                    // that still need an invoice.
                    string query1 = "select distinct(scannedbatchid) from XCARRIER_SUPPLIER_BATCH_SHIPMENTS where (SHIPDATE >='" + startday + " " + starttime + "' and SHIPDATE <='" + currentday + " " + endtime + "')";
                    var firstSqlCommand3 = new SqlDataAdapter(query1, mySqlConnection3);
                    System.Console.Write(query1);
                    // The query and the resulting row count go both to the console and, through
                    // addquery, to the append-only log.
                    addquery(query1);
                    firstSqlCommand3.Fill(command3);
                    System.Console.Write(command3.Tables[0].Rows.Count.ToString());
                    addquery(command3.Tables[0].Rows.Count.ToString());
                    if (command3.Tables[0].Rows.Count > 0)
                    {
                        for (int n = 0; n < command3.Tables[0].Rows.Count; n++)
                        {
                             queryupdate = "";
                            // The row filter requires a non-null ECS_SHIPPINGNO, this batch, a
                            // ship date in the window, status Shipped, and a still-null HTSCODE,
                            // meaning not yet flagged by this method. It also requires a
                            // TRACKING_NO that appears on a manifested, shipped shipment in the
                            // same window.
                            queryupdate = "select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID=@scannedbatchid and (SHIPDATE >='" + startday + " " + starttime + "' and SHIPDATE <='" + currentday + " " + endtime + "') and status='Shipped' and HTSCODE is null and TRACKING_NO in (select TRACKING_NUMBER from xcarrier_supplier_shipments where MANIFEST_ID<>'' and (SHIP_DATE >='" + startday + " " + starttime + "' and SHIP_DATE <='" + currentday + " " + endtime + "') and SHIPMENT_STATUS='Shipped')";


                            // The adapter captures the SQL text when it is constructed, so this is
                            // the query Fill runs, with the batch id bound as a parameter. The
                            // strings assigned to queryupdate afterwards only reach the console
                            // and the log.
                            var firstSqlCommand4dup = new SqlDataAdapter(queryupdate, mySqlConnection3);
                            firstSqlCommand4dup.SelectCommand.Parameters.AddWithValue("@scannedbatchid", command3.Tables[0].Rows[n]["ScannedBatchID"].ToString());
                            DataSet command3dup = new DataSet();
                            queryupdate = "";
                            queryupdate = "select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID=@scannedbatchid and (SHIPDATE >='" + startday + " " + starttime + "' and SHIPDATE <='" + currentday + " " + endtime + "') and status='Shipped' and HTSCODE is null and Requestno in (select delivery_num from xcarrier_supplier_shipments where MANIFEST_ID<>'')";
                            System.Console.Write(queryupdate);
                            // Fill creates Tables[0] even when no rows match, so the Rows.Count
                            // check below sees zero for an empty batch instead of finding no
                            // table.
                            firstSqlCommand4dup.Fill(command3dup);
                            queryupdate = "";
                            queryupdate = "select REQUESTNO,SHIPTOADDRESSLINE3,QTY,MATERIALID,* from xcarrier_supplier_batch_shipments where not ECS_SHIPPINGNO is null and ScannedBatchID=@scannedbatchid and (SHIPDATE >='" + startday + " " + starttime + "' and SHIPDATE <='" + currentday + " " + endtime + "') and status='Shipped' and HTSCODE is null and TRACKING_NO in (select TRACKING_NUMBER from xcarrier_supplier_shipments where MANIFEST_ID<>'' and (SHIP_DATE >='" + startday + " " + starttime + "' and SHIP_DATE <='" + currentday + " " + endtime + "') and SHIPMENT_STATUS='Shipped')";


                            addquery(queryupdate);
                            System.Console.Write(command3dup.Tables[0].Rows.Count.ToString());
                            addquery(command3dup.Tables[0].Rows.Count.ToString());
                            // A batch with no qualifying rows sends nothing and writes no files.
                            if (command3dup.Tables[0].Rows.Count > 0)
                            {
                                // The create request is rebuilt from scratch for each batch.
                                bodyreq = "";
                                //createPI                          
                                bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                // codeUser, password and the Basic header further down all use the
                                // WSVC account. The rest of the call context is the language code,
                                // pool alias PROD and empty poolId and requestConfig values.
                                bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                bodyreq += "</callContext>" + Environment.NewLine;

                                // ZPW_PIHBT receives one GRP1 table line per row, carrying
                                // REQUESTNO as ZPOHNUM, MATERIALID as ZITMREF, SHIPTOADDRESSLINE3
                                // as ZITMLIN and QTY as ZITMQTY.
                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPW_PIHBT</publicName>" + Environment.NewLine;
                                bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                //POLINES
                                int countq = 1;
                                
                                for (int a = 0; a < command3dup.Tables[0].Rows.Count; a++)
                                {
                                    // LIN NUM counts from 1 in row order, so three rows get NUM
                                    // values 1, 2 and 3. Column values go into the CDATA text
                                    // exactly as stored.
                                    bodyreq += "<LIN NUM=\"" + countq + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3dup.Tables[0].Rows[a]["REQUESTNO"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command3dup.Tables[0].Rows[a]["MATERIALID"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMLIN\" >" + command3dup.Tables[0].Rows[a]["SHIPTOADDRESSLINE3"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMQTY\" >" + command3dup.Tables[0].Rows[a]["QTY"].ToString() + "</FLD>" + Environment.NewLine;
                                  bodyreq += "</LIN>" + Environment.NewLine;

                                  countq++;
                                }
                                bodyreq += "</TAB>" + Environment.NewLine;
                                bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                bodyreq += "</wss:run>" + Environment.NewLine;
                                bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                // The full request is logged before sending, with the content of
                                // its password element masked by addquery.
                                addquery(bodyreq);
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\request";
                                    // The file name joins batch id and loop index; batch B7 at
                                    // index 2 gives create_PI_request_B7_2.xml. A rerun with the
                                    // same batch at the same position overwrites the earlier copy.
                                    // A write failure is ignored and the call still goes ahead.
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\create_PI_request_" + command3.Tables[0].Rows[n]["ScannedBatchID"].ToString() + "_" + n + ".xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(bodyreq);

                                    }
                                }
                                catch (Exception ex)
                                {

                                }


                                string result = null;
                                string username = "WSVC";
                                string password = "YOUR_WSVC_PASSWORD";
                                // A fresh HttpWebRequest is needed for every call, because a sent
                                // request object cannot be sent again. The tracking call below
                                // therefore builds its own req12.
                                System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                String encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                req11.Headers.Add("soapAction", "\"");
                                req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                req11.PreAuthenticate = true;
                                req11.Method = "POST";
                                req11.KeepAlive = true;
                                req11.ContentType = "text/xml;charset=UTF-8";

                                // Errors while writing the body are swallowed, and GetResponse
                                // still runs after them.
                                try
                                {
                                    Stream newStream = req11.GetRequestStream();
                                    byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                    newStream.Write(requestbytes, 0, requestbytes.Length);
                                    newStream.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                System.Net.HttpWebResponse resp = null;
                                try
                                {
                                    // A WebException from a timeout, a refused connection or an
                                    // error status leaves resp null. Its message is written over
                                    // DeliveryEXCreatePI.xml, and both the row flags and the
                                    // tracking call are skipped for this batch.
                                    resp = (System.Net.HttpWebResponse)req11.GetResponse();
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                        StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\DeliveryEXCreatePI.xml");
                                        using (partialinfolocpackout)
                                        {
                                            partialinfolocpackout.Write(ex.Message.ToString());

                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                }

                                // Only the HTTP status decides success. The text inside resultXml
                                // is logged and saved but not inspected before the rows are
                                // flagged.
                                if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    Stream getResponse = resp.GetResponseStream();
                                    StreamReader readStream = new StreamReader(getResponse);
                                    String responseutf8 = readStream.ReadToEnd();
                                    resp.Close();

                                    System.Xml.XmlDocument responsexml = new System.Xml.XmlDocument();
                                    // LoadXml throws if the body is not well-formed XML. That
                                    // exception leaves the batch loop through the catch around it,
                                    // so the remaining batches wait for the next run.
                                    responsexml.LoadXml(responseutf8);
                                    addquery(responseutf8.ToString());

                                    try
                                    {
                                        string plocpackoutl = @"C:\Quabenix\PurchaseInvoice\response";
                                        // The response file uses the same batch id and index as
                                        // the matching request file, so the two can be paired on
                                        // disk.
                                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackoutl + "\\Create_PI_Response_"+ command3.Tables[0].Rows[n]["ScannedBatchID"].ToString()+"_"+n+".xml");
                                        using (partialinfolocpackoutl)
                                        {
                                            partialinfolocpackoutl.Write(responseutf8.ToString());

                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    
                                    // Each row gets its own UPDATE keyed on REQUESTNO, MATERIALID,
                                    // SHIPTOADDRESSLINE3, QTY and batch id. Rows that share all
                                    // five values are flagged together by the first statement and
                                    // simply matched again by the later ones.
                                    for (int od = 0; od < command3dup.Tables[0].Rows.Count; od++)
                                    {

                                        try
                                        {
                                            // The HTSCODE is null filter in the select above
                                            // relies on this value to keep a row from being sent
                                            // to ZPW_PIHBT twice.
                                            string squery44 = "UPDATE XCARRIER_SUPPLIER_BATCH_SHIPMENTS SET HTSCODE='MANIFESTEDUP' WHERE REQUESTNO=@requestno AND MATERIALID=@materialid AND SHIPTOADDRESSLINE3=@shiptoaddressline3 AND QTY=@qty and scannedbatchid=@scannedbatchid";


                                            SqlCommand updateCommand = new SqlCommand(squery44, con3);
                                            updateCommand.Parameters.AddWithValue("@requestno", command3dup.Tables[0].Rows[od]["REQUESTNO"].ToString());
                                            updateCommand.Parameters.AddWithValue("@materialid", command3dup.Tables[0].Rows[od]["MATERIALID"].ToString());
                                            updateCommand.Parameters.AddWithValue("@shiptoaddressline3", command3dup.Tables[0].Rows[od]["SHIPTOADDRESSLINE3"].ToString());
                                            updateCommand.Parameters.AddWithValue("@qty", command3dup.Tables[0].Rows[od]["QTY"].ToString());
                                            updateCommand.Parameters.AddWithValue("@scannedbatchid", command3.Tables[0].Rows[n]["ScannedBatchID"].ToString());
                                            addquery(squery44);
                                            // con3 is opened only when closed and is closed again
                                            // after each row, so one failed statement does not
                                            // leave it open for the next. The catch closes it as
                                            // well.
                                            if (con3.State == System.Data.ConnectionState.Closed)
                                                con3.Open();
                                            updateCommand.ExecuteNonQuery();
                                            con3.Close();
                                        }
                                        catch (Exception ex)
                                        {
                                            // A failing row is recorded over exceptionresult.xml
                                            // and the loop moves on, so that row keeps a null
                                            // HTSCODE while the other rows of the batch are
                                            // flagged.
                                            con3.Close();
                                            try
                                            {
                                                string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                                StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                                                using (partialinfolocpackoutl)
                                                {
                                                    partialinfolocpackoutl.Write(ex.Message.ToString());
                                                }
                                            }
                                            catch (Exception exc)
                                            {
                                            }
                                        }
                                    }

                                    //---------------------------trackingnumber
                                    bodyreq = "";
                                    // This second request covers the same rows. ZPW_INBTRK
                                    // receives each row's tracking number, and the request is
                                    // built only after the invoice call has returned 200.
                                    bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                    bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                    bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                    bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                    bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                    bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                    bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                    bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                    bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                    bodyreq += "</callContext>" + Environment.NewLine;

                                    bodyreq += "<publicName xsi:type=\"xsd:string\">ZPW_INBTRK</publicName>" + Environment.NewLine;
                                    bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                    bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                    bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                    //POLINES
                                    for (int a = 0; a < command3dup.Tables[0].Rows.Count; a++)
                                    {
                                        // Lines are numbered a+1. Every row emits a line in both
                                        // requests, so the numbering matches the create request.
                                        bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                        bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3dup.Tables[0].Rows[a]["REQUESTNO"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZITMREF\" >" + command3dup.Tables[0].Rows[a]["MATERIALID"].ToString() + "</FLD>" + Environment.NewLine;
                                        // TRACKING_NO comes from the wildcard columns of the
                                        // select. ZBATCH is always sent empty.
                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command3dup.Tables[0].Rows[a]["TRACKING_NO"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + command3dup.Tables[0].Rows[a]["QTY"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZBATCH\"></FLD>" + Environment.NewLine;
                                        bodyreq += "</LIN>" + Environment.NewLine;
                                    }
                                    bodyreq += "</TAB>" + Environment.NewLine;
                                    bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                    bodyreq += "</wss:run>" + Environment.NewLine;
                                    bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                    bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                    addquery(bodyreq);
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\BatchTrackNo\request";
                                        // Unlike the create files, this name holds only the batch
                                        // id, so a later run for the same batch overwrites its
                                        // earlier tracking request.
                                        StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\Create_BatchTrack_Request_" + command3.Tables[0].Rows[n]["ScannedBatchID"].ToString() + ".xml");
                                        using (partialinfolocpackout)
                                        {
                                            partialinfolocpackout.Write(bodyreq);

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed write only prints its message to the console,
                                        // and the request is sent regardless.
                                        System.Console.Write(ex.Message);
                                    }


                                    username = "WSVC";
                                    password = "YOUR_WSVC_PASSWORD";
                                    System.Net.HttpWebRequest req12 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                    encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                    req12.Headers.Add("soapAction", "\"");
                                    req12.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                    req12.PreAuthenticate = true;
                                    req12.Method = "POST";
                                    req12.KeepAlive = true;
                                    req12.ContentType = "text/xml;charset=UTF-8";

                                    try
                                    {
                                        Stream newStream = req12.GetRequestStream();
                                        byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                        newStream.Write(requestbytes, 0, requestbytes.Length);
                                        newStream.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    System.Net.HttpWebResponse resp1 = null;
                                    try
                                    {
                                        // The HTSCODE flags are already written at this point, so
                                        // a failure here is swallowed and leaves the rows flagged.
                                        resp1 = (System.Net.HttpWebResponse)req12.GetResponse();
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    if (resp1 != null && resp1.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        getResponse = resp1.GetResponseStream();
                                        readStream = new StreamReader(getResponse);
                                        responseutf8 = readStream.ReadToEnd();
                                        resp1.Close();

                                        responsexml = new System.Xml.XmlDocument();
                                        responsexml.LoadXml(responseutf8);
                                        addquery(responseutf8.ToString());
                                        // A reply without a resultXml element makes the [0] index
                                        // null, so InnerText throws and ends the batch loop
                                        // through the catch below.
                                        result = responsexml.GetElementsByTagName("resultXml")[0].InnerText;

                                        try
                                        {
                                            string plocpackoutl = @"C:\Quabenix\BatchTrackNo\response";
                                            StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackoutl + "\\Create_BatchTrack_Response_" + command3.Tables[0].Rows[n]["ScannedBatchID"].ToString() + ".xml");
                                            using (partialinfolocpackoutl)
                                            {
                                                // Only the inner resultXml text is saved here,
                                                // whereas the create response file holds the whole
                                                // envelope.
                                                partialinfolocpackoutl.Write(result.ToString());

                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    }

                                    //------------------------trackingnumber
                                }                                      

                            }

                        }


                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // The file is recreated on each write, so it holds only the most recent
                        // message from any of the handlers that use it.
                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                        using (partialinfolocpackoutl)
                        {
                            partialinfolocpackoutl.Write(ex.Message.ToString());

                        }
                    }
                    catch (Exception exc)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    // This outermost guard records in the same file anything thrown outside the
                    // inner try.
                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                    StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                    using (partialinfolocpackoutl)
                    {
                        partialinfolocpackoutl.Write(ex.Message.ToString());

                    }
                }
                catch (Exception exc)
                {
                }
            }
        }
        /// <summary>
        /// Works shipment by shipment. For each manifested, shipped XCARRIER_SUPPLIER_SHIPMENTS row
        /// in the seven-day window whose LATITUDE is still null, it lists the packed items of that
        /// shipment's packages and sends them to ZPWPIH. After an HTTP 200 reply, it sets
        /// LATITUDE='MANIFESTEDUP' and sends the same items with their package tracking numbers to
        /// ZPWPOTRACK. Unlike the batch method, it writes no request or response files; payloads
        /// and replies go only to the addquery log.
        /// </summary>
        public void CreatePurchaseInvoiceNew()
        {
            try
            {
                string bodyreq = "";
                DateTime day = DateTime.Today.AddDays(-6);
                var startday = day.ToString("yyyy-MM-dd");
                string starttime = "00:00:00";
                string endtime = "23:59:59";
                DateTime now = DateTime.Now.Date;
                var currentday = now.ToString("yyyy-MM-dd");
                DataSet command3 = new DataSet();
                try
                {
                    string connectionstring3 = System.Configuration.ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString;
                    SqlConnection mySqlConnection3 = new SqlConnection(connectionstring3);
                    SqlConnection con3 = new SqlConnection(connectionstring3);

                    string query1 = "";
                    // A null LATITUDE is the not-yet-invoiced test. The UPDATE further down writes
                    // MANIFESTEDUP into that column after a successful call.
                    query1 = "SELECT * FROM XCARRIER_SUPPLIER_SHIPMENTS where (XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE >='" + startday + " " + starttime + "' and XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE <='" + currentday + " " + endtime + "') and not XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_ID is null and XCARRIER_SUPPLIER_SHIPMENTS.SHIPMENT_STATUS='Shipped' and XCARRIER_SUPPLIER_SHIPMENTS.LATITUDE is null";
                    var firstSqlCommand3 = new SqlDataAdapter(query1, mySqlConnection3);
                    System.Console.Write(query1);
                    firstSqlCommand3.Fill(command3);
                    addquery(query1);
                    System.Console.Write(command3.Tables[0].Rows.Count.ToString());
                    addquery(command3.Tables[0].Rows.Count.ToString());
                    if (command3.Tables[0].Rows.Count > 0)
                    {
                        for (int n = 0; n < command3.Tables[0].Rows.Count; n++)
                        {
                            bodyreq = "";
                            //createPI                          
                            bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                            bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                            bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                            bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                            bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                            bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                            bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                            bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                            bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                            bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                            bodyreq += "</callContext>" + Environment.NewLine;

                            bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWPIH</publicName>" + Environment.NewLine;
                            bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                            bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                            bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                            //POLINES
                            int count = 1;
                            DataSet command4 = new DataSet();
                            try
                            {
                                // Joins package master to packing items on HANDLING_UNIT, and to
                                // the shipment on SHIPPING_NUM. The result is one row per packed
                                // item per package, each with its package's TRACKING_NUM, so an
                                // item split across two packages gives two rows.
                                string query = "SELECT dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.HANDLING_UNIT, dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.TRACKING_NUM, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.ITEMNUM,dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.PRODUCT_NUM, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.ITEM_DESCRIPTION,dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.PARTIAL_QUANTITY, dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.SERIAL_NUM FROM dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER INNER JOIN dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER ON dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.HANDLING_UNIT = dbo.XCARRIER_SUPPLIER_PACKINGITEMS_MASTER.HANDLING_UNIT INNER JOIN dbo.XCARRIER_SUPPLIER_SHIPMENTS ON dbo.XCARRIER_SUPPLIER_PACKAGE_MASTER.SHIPPING_NUM = dbo.XCARRIER_SUPPLIER_SHIPMENTS.SHIPPING_NUM where dbo.XCARRIER_SUPPLIER_SHIPMENTS.SHIPPING_NUM=@shippingnum";
                                var firstSqlCommand4 = new SqlDataAdapter(query, mySqlConnection3);
                                firstSqlCommand4.SelectCommand.Parameters.AddWithValue("@shippingnum", command3.Tables[0].Rows[n]["SHIPPING_NUM"].ToString());
                                // A failed item query is swallowed here and leaves command4
                                // without a table. The Tables[0] read just below then throws,
                                // which ends the whole shipment loop through the catch further
                                // down.
                                firstSqlCommand4.Fill(command4);
                            }
                            catch (Exception ex)
                            {
                            }


                            // Each packed item becomes a line: the shipment's DELIVERY_NUM as
                            // ZPOHNUM, ITEMNUM as ZITMREF, PRODUCT_NUM as ZITMLIN and
                            // PARTIAL_QUANTITY as ZITMQTY. A shipment with no packed items still
                            // sends an empty GRP1 table.
                            for (int a = 0; a < command4.Tables[0].Rows.Count; a++)
                            {
                                bodyreq += "<LIN NUM=\"" + count + "\">" + Environment.NewLine;

                                bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                bodyreq += "<FLD NAM=\"ZITMREF\" >" + command4.Tables[0].Rows[a]["ITEMNUM"].ToString() + "</FLD>" + Environment.NewLine;
                                bodyreq += "<FLD NAM=\"ZITMLIN\" >" + command4.Tables[0].Rows[a]["PRODUCT_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                bodyreq += "<FLD NAM=\"ZITMQTY\" >" + command4.Tables[0].Rows[a]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + Environment.NewLine;
                                bodyreq += "</LIN>" + Environment.NewLine;

                                count++;
                            }
                            bodyreq += "</TAB>" + Environment.NewLine;
                            bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                            bodyreq += "</wss:run>" + Environment.NewLine;
                            bodyreq += "</soapenv:Body>" + Environment.NewLine;
                            bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                            // The payload is logged with its password masked. This method keeps no
                            // separate request file.
                            addquery(bodyreq);
                            string result = null;
                            string username = "WSVC";
                            string password = "YOUR_WSVC_PASSWORD";
                            System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                            String encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                            req11.Headers.Add("soapAction", "\"");
                            req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                            req11.PreAuthenticate = true;
                            req11.Method = "POST";
                            req11.KeepAlive = true;
                            req11.ContentType = "text/xml;charset=UTF-8";

                            try
                            {
                                Stream newStream = req11.GetRequestStream();
                                byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                newStream.Write(requestbytes, 0, requestbytes.Length);
                                newStream.Close();
                            }
                            catch (Exception ex)
                            {
                            }

                            System.Net.HttpWebResponse resp = null;
                            try
                            {
                                // A failed call is written over DeliveryEXCreatePI.xml and leaves
                                // LATITUDE null. The shipment is then selected again by the next
                                // run as long as its ship date is within the window.
                                resp = (System.Net.HttpWebResponse)req11.GetResponse();
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\DeliveryEXCreatePI.xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(ex.Message.ToString());

                                    }
                                }
                                catch (Exception exc)
                                {
                                }
                            }

                            // Success means HTTP 200 only. The service's own result text is not
                            // checked before the flag is written.
                            if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                Stream getResponse = resp.GetResponseStream();
                                StreamReader readStream = new StreamReader(getResponse);
                                String responseutf8 = readStream.ReadToEnd();
                                resp.Close();

                                System.Xml.XmlDocument responsexml = new System.Xml.XmlDocument();
                                responsexml.LoadXml(responseutf8);
                                addquery(responseutf8.ToString());
                                //Add database update 
                                try
                                {
                                    // The flag is keyed on both the DELIVERY_NUM and the
                                    // SHIPPING_NUM of this shipment row, so other shipments of the
                                    // same delivery stay pending.
                                    string squery = "UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM=@deliverynum and SHIPPING_NUM=@shippingnum";


                                    SqlCommand updateCommand = new SqlCommand(squery, con3);
                                    updateCommand.Parameters.AddWithValue("@deliverynum", command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString());
                                    updateCommand.Parameters.AddWithValue("@shippingnum", command3.Tables[0].Rows[n]["SHIPPING_NUM"].ToString());
                                    addquery(squery);
                                    if (con3.State == System.Data.ConnectionState.Closed)
                                        con3.Open();
                                    updateCommand.ExecuteNonQuery();
                                    con3.Close();
                                }
                                catch (Exception ex)
                                {
                                    // On failure the connection is closed and the message replaces
                                    // exceptionresult.xml, but the tracking call below still goes
                                    // ahead.
                                    con3.Close();
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                                        using (partialinfolocpackoutl)
                                        {
                                            partialinfolocpackoutl.Write(ex.Message.ToString());
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                }
                                // Tracking request for the same packed items. ZPWPOTRACK receives
                                // each item's package TRACKING_NUM and quantity, with PRODUCT_NUM
                                // as ZPOPLIN.
                                bodyreq = "";
                                bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                bodyreq += "</callContext>" + Environment.NewLine;

                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + Environment.NewLine;
                                bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                //POLINES
                                for (int a = 0; a < command4.Tables[0].Rows.Count; a++)
                                {
                                    // Numbering uses a+1, which equals the count used in the
                                    // create request because every item row emits a line in both.
                                    bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command4.Tables[0].Rows[a]["ITEMNUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command4.Tables[0].Rows[a]["TRACKING_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + command4.Tables[0].Rows[a]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZPOPLIN\">" + command4.Tables[0].Rows[a]["PRODUCT_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "</LIN>" + Environment.NewLine;
                                }
                                bodyreq += "</TAB>" + Environment.NewLine;
                                bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                bodyreq += "</wss:run>" + Environment.NewLine;
                                bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                addquery(bodyreq);


                                username = "WSVC";
                                password = "YOUR_WSVC_PASSWORD";
                                System.Net.HttpWebRequest req12 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                req12.Headers.Add("soapAction", "\"");
                                req12.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                req12.PreAuthenticate = true;
                                req12.Method = "POST";
                                req12.KeepAlive = true;
                                req12.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    Stream newStream = req12.GetRequestStream();
                                    byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                    newStream.Write(requestbytes, 0, requestbytes.Length);
                                    newStream.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                System.Net.HttpWebResponse resp1 = null;
                                try
                                {
                                    // A failed tracking call is swallowed without any log file,
                                    // and LATITUDE has already been set by this point.
                                    resp1 = (System.Net.HttpWebResponse)req12.GetResponse();
                                }
                                catch (Exception ex)
                                {
                                }

                                if (resp1 != null && resp1.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    getResponse = resp1.GetResponseStream();
                                    readStream = new StreamReader(getResponse);
                                    responseutf8 = readStream.ReadToEnd();
                                    resp1.Close();

                                    responsexml = new System.Xml.XmlDocument();
                                    responsexml.LoadXml(responseutf8);
                                    addquery(responseutf8.ToString());
                                    // A reply lacking resultXml makes this index null and throws,
                                    // which ends the shipment loop through the catch below.
                                    result = responsexml.GetElementsByTagName("resultXml")[0].InnerText;
                                }
                            }

                        }


                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // Any exception that escapes the shipment loop is written here, replacing
                        // the previous message.
                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                        using (partialinfolocpackoutl)
                        {
                            partialinfolocpackoutl.Write(ex.Message.ToString());

                        }
                    }
                    catch (Exception exc)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                    StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                    using (partialinfolocpackoutl)
                    {
                        partialinfolocpackoutl.Write(ex.Message.ToString());

                    }
                }
                catch (Exception exc)
                {

                }
            }
        }
        /// <summary>
        /// Uses the same selection and LATITUDE flag as CreatePurchaseInvoiceNew, but first sums
        /// packed quantities per ITEMNUM and PRODUCT_NUM across all of a shipment's packages. It
        /// sends those totals to ZPWUPD with DELIVERY_NUM as ZBPRVCR, and replaces an item named
        /// "Auto" with the purchase-order line found through GETPO_InboundSAGE. Shipments without
        /// package rows are skipped and stay pending. Copies of both requests are written to files
        /// keyed by DELIVERY_NUM.
        /// </summary>
        public void CreatePurchaseInvoiceUPdatedByGroup()
        {
            try
            {
                // creatpi receives the document number parsed from the reply of the create call.
                string creatpi = "", bodyreq = "";
                DateTime day = DateTime.Today.AddDays(-6);
                var startday = day.ToString("yyyy-MM-dd");
                string starttime = "00:00:00";
                string endtime = "23:59:59";
                DateTime now = DateTime.Now.Date;
                var currentday = now.ToString("yyyy-MM-dd");
                DataSet command3 = new DataSet();
                try
                {
                    string connectionstring3 = System.Configuration.ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString;
                    SqlConnection mySqlConnection3 = new SqlConnection(connectionstring3);
                    SqlConnection con3 = new SqlConnection(connectionstring3);

                    string query1 = "";
                    query1 = "SELECT * FROM XCARRIER_SUPPLIER_SHIPMENTS where (XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE >='" + startday + " " + starttime + "' and XCARRIER_SUPPLIER_SHIPMENTS.SHIP_DATE <='" + currentday + " " + endtime + "') and not XCARRIER_SUPPLIER_SHIPMENTS.MANIFEST_ID is null and XCARRIER_SUPPLIER_SHIPMENTS.SHIPMENT_STATUS='Shipped' and XCARRIER_SUPPLIER_SHIPMENTS.LATITUDE is null";
                    var firstSqlCommand3 = new SqlDataAdapter(query1, mySqlConnection3);
                    System.Console.Write(query1);
                    firstSqlCommand3.Fill(command3);
                    addquery(query1);
                    System.Console.Write(command3.Tables[0].Rows.Count.ToString());
                    addquery(command3.Tables[0].Rows.Count.ToString());
                    if (command3.Tables[0].Rows.Count > 0)
                    {
                        for (int n = 0; n < command3.Tables[0].Rows.Count; n++)
                        {
                            // Cleared for each shipment, so an "Auto" line never carries values
                            // left over from the previous shipment's lookup. If the lookup finds
                            // no lines, the "Auto" line goes out with empty fields.
                            strLineItem = "";
                            strLineNo = "";
                            strLineQty = "";
                            creatpi = "";
                            bodyreq = "";
                            //createPI                          
                            bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                            bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                            bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                            bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                            bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                            bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                            bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                            bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                            bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                            bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                            bodyreq += "</callContext>" + Environment.NewLine;

                            bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + Environment.NewLine;
                            bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                            bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                            bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;

                            //POLINES
                            int count = 1;
                            DataSet command4 = new DataSet();
                            DataSet command5 = new DataSet();
                            DataSet command6 = new DataSet();
                            string filter = "";
                            var itemquery = "";
                            string query = "";
                            // Package rows of this shipment. Their HANDLING_UNIT values are bound
                            // into the IN lists of the two queries below.
                            query = "SELECT * FROM XCARRIER_SUPPLIER_PACKAGE_MASTER where SHIPPING_NUM=@shippingnum";
                            itemquery = "";
                            var firstSqlCommand6 = new SqlDataAdapter(query, mySqlConnection3);
                            firstSqlCommand6.SelectCommand.Parameters.AddWithValue("@shippingnum", command3.Tables[0].Rows[n]["SHIPPING_NUM"].ToString());
                            firstSqlCommand6.Fill(command6);
                            if (command6.Tables[0].Rows.Count > 0)
                            {
                                // Builds one parameter name per package: three packages give
                                // "@hu0,@hu1,@hu2,", and the Substring below drops the trailing
                                // comma to leave "@hu0,@hu1,@hu2".
                                for (int m = 0; m <= command6.Tables[0].Rows.Count - 1; m++)
                                {
                                    filter = filter + "@hu" + m + ",";
                                }
                                filter = filter.Substring(0, filter.Length - 1);
                            }
                            else
                                continue; // no packages yet: nothing to invoice, the shipment stays for a later run

                            // Totals PARTIAL_QUANTITY per ITEMNUM and PRODUCT_NUM over every
                            // listed handling unit, so an item packed as 2 and 3 in two packages
                            // becomes one row of 5. Row order is whatever the server returns for
                            // the GROUP BY.
                            itemquery = "select distinct ITEMNUM, sum(PARTIAL_QUANTITY)as PARTIAL_QUANTITY,PRODUCT_NUM from XCARRIER_SUPPLIER_PACKINGITEMS_MASTER where HANDLING_UNIT in (" + filter + ") group by ITEMNUM,PRODUCT_NUM";
                            var firstSqlCommand5 = new SqlDataAdapter(itemquery, mySqlConnection3);
                            // Each @huN is bound to the handling unit of package row N. This
                            // matches the names built above, since both loops walk command6 by the
                            // same index.
                            for (int m = 0; m < command6.Tables[0].Rows.Count; m++)
                                firstSqlCommand5.SelectCommand.Parameters.AddWithValue("@hu" + m, command6.Tables[0].Rows[m]["HANDLING_UNIT"].ToString());
                            firstSqlCommand5.Fill(command5);
                            string query8 = "";
                            // The package rows are fetched again through the same IN list to
                            // supply the tracking numbers used by the second request.
                            query8 = "select TRACKING_NUM,* from XCARRIER_SUPPLIER_PACKAGE_MASTER where  HANDLING_UNIT in  (" + filter + ")";
                            var firstSqlCommand8 = new SqlDataAdapter(query8, mySqlConnection3);
                            for (int m = 0; m < command6.Tables[0].Rows.Count; m++)
                                firstSqlCommand8.SelectCommand.Parameters.AddWithValue("@hu" + m, command6.Tables[0].Rows[m]["HANDLING_UNIT"].ToString());
                            firstSqlCommand8.Fill(command4);

                            for (int a = 0; a < command5.Tables[0].Rows.Count; a++)
                            {
                                // A row whose ITEMNUM is exactly "Auto" is replaced by the
                                // purchase-order line from GETPO_InboundSAGE, but only when it is
                                // the first row. An "Auto" row at any later position adds no line
                                // and leaves count unchanged.
                                if (command5.Tables[0].Rows[a]["ITEMNUM"].ToString() == "Auto")
                                {
                                    if (a == 0)
                                    {
                                        string poinout = "";
                                        // The Response text comes back in poinout. What this
                                        // method puts into the line are the strLineItem, strLineNo
                                        // and strLineQty values the call leaves behind.
                                        poinout = GETPO_InboundSAGE(command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString(), "");
                                        bodyreq += "<LIN NUM=\"" + count + "\">" + Environment.NewLine;

                                        bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                        // ZITMLIN gets strLineNo (child 13 of the last PO line)
                                        // and ZITMQTY gets strLineQty (child 4).
                                        bodyreq += "<FLD NAM=\"ZITMREF\" >" + strLineItem + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZITMLIN\" >" + strLineNo + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZITMQTY\" >" + strLineQty + "</FLD>" + Environment.NewLine;
                                        // ZBPRVCR repeats the shipment's DELIVERY_NUM, the same
                                        // value sent as ZPOHNUM.
                                        bodyreq += "<FLD NAM=\"ZBPRVCR\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "</LIN>" + Environment.NewLine;

                                        count++;
                                    }
                                }
                                else
                                {
                                    // Ordinary items use the summed quantity, with PRODUCT_NUM as
                                    // the line number.
                                    bodyreq += "<LIN NUM=\"" + count + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command5.Tables[0].Rows[a]["ITEMNUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMLIN\" >" + command5.Tables[0].Rows[a]["PRODUCT_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMQTY\" >" + command5.Tables[0].Rows[a]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZBPRVCR\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "</LIN>" + Environment.NewLine;

                                    count++;
                                }
                            }
                            bodyreq += "</TAB>" + Environment.NewLine;
                            bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                            bodyreq += "</wss:run>" + Environment.NewLine;
                            bodyreq += "</soapenv:Body>" + Environment.NewLine;
                            bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                            addquery(bodyreq);
                            try
                            {
                                string plocpackout = @"C:\Quabenix\request";
                                // The request copy is named by DELIVERY_NUM, for example
                                // create_PI_PO_request_D100.xml, and is overwritten by any later
                                // request for the same delivery. CreatePurchaseInvoicebyEDI writes
                                // the same prefix keyed by PONo, so equal values share one file.
                                StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\create_PI_PO_request_" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + ".xml");
                                using (partialinfolocpackout)
                                {
                                    partialinfolocpackout.Write(bodyreq);

                                }
                            }
                            catch (Exception ex)
                            {

                            }


                            string result = null;
                            string username = "WSVC";
                            string password = "YOUR_WSVC_PASSWORD";
                            System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                            // The same WSVC account as the one in the call context inside the
                            // payload.
                            String encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                            req11.Headers.Add("soapAction", "\"");
                            req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                            req11.PreAuthenticate = true;
                            req11.Method = "POST";
                            req11.KeepAlive = true;
                            req11.ContentType = "text/xml;charset=UTF-8";

                            try
                            {
                                Stream newStream = req11.GetRequestStream();
                                byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                newStream.Write(requestbytes, 0, requestbytes.Length);
                                newStream.Close();
                            }
                            catch (Exception ex)
                            {
                            }

                            System.Net.HttpWebResponse resp = null;
                            try
                            {
                                // A failed create call is recorded over DeliveryEXCreatePI.xml.
                                // LATITUDE stays null, so the shipment is retried by a later run.
                                resp = (System.Net.HttpWebResponse)req11.GetResponse();
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\DeliveryEXCreatePI.xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(ex.Message.ToString());

                                    }
                                }
                                catch (Exception exc)
                                {
                                }
                            }

                            if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                Stream getResponse = resp.GetResponseStream();
                                StreamReader readStream = new StreamReader(getResponse);
                                String responseutf8 = readStream.ReadToEnd();
                                resp.Close();

                                System.Xml.XmlDocument responsexml = new System.Xml.XmlDocument();
                                responsexml.LoadXml(responseutf8);
                                addquery(responseutf8.ToString());
                                // Extracts the created document number from the reply text. From
                                // the first "|Creation of", it takes 22 characters and strips the
                                // 13-character "|Creation of " prefix, leaving up to nine
                                // characters. If fewer than 22 characters follow the match,
                                // Substring throws and the shipment loop ends before LATITUDE is
                                // set.
                                if (responseutf8.Contains("|Creation of"))
                                {
                                    String toSearchw = "|Creation of";
                                    string result1w = string.Empty;
                                    int indexw = responseutf8.IndexOf(toSearchw);
                                    if (indexw >= 0)
                                    {
                                        result1w = responseutf8.Substring(indexw, 22);
                                        result1w = result1w.Replace("|Creation of ", "");
                                    }
                                    // creatpi holds the extracted text only for this shipment and
                                    // is reset at the top of the next pass.
                                    creatpi = result1w;
                                }
                                //Add database update 
                                try
                                {
                                    // This is the same flag as in CreatePurchaseInvoiceNew, so a
                                    // shipment flagged by either method is skipped by both.
                                    string squery = "UPDATE xcarrier_supplier_shipments SET LATITUDE='MANIFESTEDUP' WHERE DELIVERY_NUM=@deliverynum and SHIPPING_NUM=@shippingnum";


                                    SqlCommand updateCommand = new SqlCommand(squery, con3);
                                    updateCommand.Parameters.AddWithValue("@deliverynum", command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString());
                                    updateCommand.Parameters.AddWithValue("@shippingnum", command3.Tables[0].Rows[n]["SHIPPING_NUM"].ToString());
                                    addquery(squery);
                                    if (con3.State == System.Data.ConnectionState.Closed)
                                        con3.Open();
                                    updateCommand.ExecuteNonQuery();
                                    con3.Close();
                                }
                                catch (Exception ex)
                                {
                                    con3.Close();
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                                        using (partialinfolocpackoutl)
                                        {
                                            partialinfolocpackoutl.Write(ex.Message.ToString());
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                }
                                // The tracking request walks the same aggregated rows, so the
                                // "Auto" rule and the row order match the create request.
                                bodyreq = "";
                                bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                bodyreq += "</callContext>" + Environment.NewLine;

                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + Environment.NewLine;
                                bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                //POLINES
                                for (int a = 0; a < command5.Tables[0].Rows.Count; a++)
                                {
                                    // An "Auto" row again sends the PO-line values, and only at
                                    // index 0. The continue makes every "Auto" row skip the
                                    // generic line below.
                                    if (command5.Tables[0].Rows[a]["ITEMNUM"].ToString() == "Auto")
                                    {
                                        if (a == 0)
                                        {
                                            // Numbering uses the row index plus one, so with rows
                                            // 0 to 3 and an "Auto" row at index 1, the lines are
                                            // numbered 1, 3 and 4.
                                            bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                            bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                            bodyreq += "<FLD NAM=\"ZITMREF\" >" + strLineItem + "</FLD>" + Environment.NewLine;
                                            // ZTDLQTY takes strLineQty and ZPOPLIN takes
                                            // strLineNo, the same PO-line values used in the
                                            // create request.
                                            bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + strLineQty + "</FLD>" + Environment.NewLine;
                                            bodyreq += "<FLD NAM=\"ZPOPLIN\">" + strLineNo + "</FLD>" + Environment.NewLine;
                                            try
                                            {
                                                // Pairs item row a with package row a by position
                                                // only. When there are more aggregated item rows
                                                // than packages, the index throws and the catch
                                                // falls back to the shipment's TRACKING_NUMBER.
                                                bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command4.Tables[0].Rows[a]["TRACKING_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                            }
                                            catch (Exception ex)
                                            {

                                                bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command3.Tables[0].Rows[n]["TRACKING_NUMBER"].ToString() + "</FLD>" + Environment.NewLine;
                                            }
                                            bodyreq += "</LIN>" + Environment.NewLine;


                                        }
                                        continue;
                                    }
                                    bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command5.Tables[0].Rows[a]["ITEMNUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + command5.Tables[0].Rows[a]["PARTIAL_QUANTITY"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZPOPLIN\">" + command5.Tables[0].Rows[a]["PRODUCT_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    try
                                    {
                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command4.Tables[0].Rows[a]["TRACKING_NUM"].ToString() + "</FLD>" + Environment.NewLine;
                                    }
                                    catch (Exception ex)
                                    {

                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command3.Tables[0].Rows[n]["TRACKING_NUMBER"].ToString() + "</FLD>" + Environment.NewLine;
                                    }
                                    bodyreq += "</LIN>" + Environment.NewLine;
                                }
                                bodyreq += "</TAB>" + Environment.NewLine;
                                bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                bodyreq += "</wss:run>" + Environment.NewLine;
                                bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                addquery(bodyreq);
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\request";
                                    // Named by DELIVERY_NUM, so the next tracking request for that
                                    // delivery overwrites this one.
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\Create_PO_Track_Request_" + command3.Tables[0].Rows[n]["DELIVERY_NUM"].ToString() + ".xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(bodyreq);

                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Console.Write(ex.Message);
                                }


                                username = "WSVC";
                                password = "YOUR_WSVC_PASSWORD";
                                System.Net.HttpWebRequest req12 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                req12.Headers.Add("soapAction", "\"");
                                req12.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                req12.PreAuthenticate = true;
                                req12.Method = "POST";
                                req12.KeepAlive = true;
                                req12.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    Stream newStream = req12.GetRequestStream();
                                    byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                    newStream.Write(requestbytes, 0, requestbytes.Length);
                                    newStream.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                System.Net.HttpWebResponse resp1 = null;
                                try
                                {
                                    // A failed tracking call is swallowed after LATITUDE has
                                    // already been written, so this method does not resend it.
                                    resp1 = (System.Net.HttpWebResponse)req12.GetResponse();
                                }
                                catch (Exception ex)
                                {
                                }

                                if (resp1 != null && resp1.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    getResponse = resp1.GetResponseStream();
                                    readStream = new StreamReader(getResponse);
                                    responseutf8 = readStream.ReadToEnd();
                                    resp1.Close();

                                    responsexml = new System.Xml.XmlDocument();
                                    responsexml.LoadXml(responseutf8);
                                    addquery(responseutf8.ToString());
                                    // A reply lacking resultXml throws here, ending the shipment
                                    // loop after this shipment has already been flagged.
                                    result = responsexml.GetElementsByTagName("resultXml")[0].InnerText;
                                }
                            }

                        }


                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                        using (partialinfolocpackoutl)
                        {
                            partialinfolocpackoutl.Write(ex.Message.ToString());

                        }
                    }
                    catch (Exception exc)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                    StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                    using (partialinfolocpackoutl)
                    {
                        partialinfolocpackoutl.Write(ex.Message.ToString());

                    }
                }
                catch (Exception exc)
                {

                }
            }
        }
        /// <summary>
        /// Invoices EDI lines that carry no batch number. For each distinct PONo and InvoiceNo pair
        /// whose rows still lack PIStatus, it sends all pending lines of that PO to ZPWUPD. After
        /// an HTTP 200 reply, it sets PIStatus='True' on every row of the PO, then sends the lines
        /// with their tracking numbers to ZPWPOTRACK. There is no date window, so a pending row
        /// stays selectable until the flag is written.
        /// </summary>
        public void CreatePurchaseInvoicebyEDI()
        {
            try
            {
                string creatpi = "", bodyreq = "";
                DataSet command3 = new DataSet();
                try
                {
                    string connectionstring3 = System.Configuration.ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString;
                    SqlConnection mySqlConnection3 = new SqlConnection(connectionstring3);
                    SqlConnection con3 = new SqlConnection(connectionstring3);

                    string query1 = "";
                    // DISTINCT together with GROUP BY yields one row per PONo and InvoiceNo pair,
                    // so a PO listed with two invoice numbers comes back twice.
                    query1 = "select distinct PONo,InvoiceNo from XCARRIER_EDI_BATCH_STANDARD where  PIStatus is NULL and  BatchNo is NULL Group by PONo, InvoiceNo ";
                    var firstSqlCommand3 = new SqlDataAdapter(query1, mySqlConnection3);
                    System.Console.Write(query1);
                    firstSqlCommand3.Fill(command3);
                    addquery(query1);
                    System.Console.Write(command3.Tables[0].Rows.Count.ToString());
                    addquery(command3.Tables[0].Rows.Count.ToString());
                    if (command3.Tables[0].Rows.Count > 0)
                    {
                        for (int n = 0; n < command3.Tables[0].Rows.Count; n++)
                        {
                            strLineItem = "";
                            strLineNo = "";
                            strLineQty = "";
                            creatpi = "";
                            bodyreq = "";
                            //createPI                          
                            bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                            bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                            bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                            bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                            bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                            bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                            bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                            bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                            bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                            bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                            bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                            bodyreq += "</callContext>" + Environment.NewLine;

                            // A null InvoiceNo reads as "" through DBNull.ToString(), so null and
                            // empty are treated alike. Both branches name ZPWUPD.
                            if (command3.Tables[0].Rows[n]["InvoiceNo"].ToString() !="")
                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + Environment.NewLine;
                            else
                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + Environment.NewLine;
                            bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                            bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                            bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                            //POLINES
                            int count = 1;
                            DataSet command6 = new DataSet();
                            string query = "";
                            // Lines are selected by PONo alone, not by InvoiceNo, among rows where
                            // both PIStatus and BatchNo are null.
                            query = "select * from XCARRIER_EDI_BATCH_STANDARD where PONo=@pono and PIStatus is NULL and  BatchNo is NULL ";
                            var firstSqlCommand6 = new SqlDataAdapter(query, mySqlConnection3);
                            firstSqlCommand6.SelectCommand.Parameters.AddWithValue("@pono", command3.Tables[0].Rows[n]["PONo"].ToString());
                            firstSqlCommand6.Fill(command6);

                            for (int a = 0; a < command6.Tables[0].Rows.Count; a++)
                            {
                                    bodyreq += "<LIN NUM=\"" + count + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["PONo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command6.Tables[0].Rows[a]["ItemNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    // Line_No goes out as ZITMLIN and Quantity as ZITMQTY,
                                    // straight from the EDI row.
                                    bodyreq += "<FLD NAM=\"ZITMLIN\" >" + command6.Tables[0].Rows[a]["Line_No"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMQTY\" >" + command6.Tables[0].Rows[a]["Quantity"].ToString() + "</FLD>" + Environment.NewLine;
                                // When the pair has an invoice number, ZBPRVCR carries each line's
                                // own InvoiceNo; otherwise it carries the PONo.
                                if (command3.Tables[0].Rows[n]["InvoiceNo"].ToString() != "")
                                    bodyreq += "<FLD NAM=\"ZBPRVCR\" >" + command6.Tables[0].Rows[a]["InvoiceNo"].ToString() + "</FLD>" + Environment.NewLine;
                                else
                                    bodyreq += "<FLD NAM=\"ZBPRVCR\" >" + command3.Tables[0].Rows[n]["PONo"].ToString() + "</FLD>" + Environment.NewLine;

                                    bodyreq += "</LIN>" + Environment.NewLine;

                                    count++;
                            }
                            bodyreq += "</TAB>" + Environment.NewLine;
                            bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                            bodyreq += "</wss:run>" + Environment.NewLine;
                            bodyreq += "</soapenv:Body>" + Environment.NewLine;
                            bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                            addquery(bodyreq);
                            try
                            {
                                string plocpackout = @"C:\Quabenix\request";
                                // Same file-name prefix as the grouped shipment method, keyed by
                                // PONo here.
                                StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\create_PI_PO_request_" + command3.Tables[0].Rows[n]["PONo"].ToString() + ".xml");
                                using (partialinfolocpackout)
                                {
                                    partialinfolocpackout.Write(bodyreq);

                                }
                            }
                            catch (Exception ex)
                            {

                            }


                            string result = null;
                            string username = "WSVC";
                            string password = "YOUR_WSVC_PASSWORD";
                            System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                            String encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                            req11.Headers.Add("soapAction", "\"");
                            req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                            req11.PreAuthenticate = true;
                            req11.Method = "POST";
                            req11.KeepAlive = true;
                            req11.ContentType = "text/xml;charset=UTF-8";

                            try
                            {
                                Stream newStream = req11.GetRequestStream();
                                byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                newStream.Write(requestbytes, 0, requestbytes.Length);
                                newStream.Close();
                            }
                            catch (Exception ex)
                            {
                            }

                            System.Net.HttpWebResponse resp = null;
                            try
                            {
                                // A failed call is recorded over DeliveryEXCreatePI.xml and
                                // PIStatus stays null, so the PO is selected again by the next
                                // run.
                                resp = (System.Net.HttpWebResponse)req11.GetResponse();
                            }
                            catch (Exception ex)
                            {
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\DeliveryEXCreatePI.xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(ex.Message.ToString());

                                    }
                                }
                                catch (Exception exc)
                                {
                                }
                            }

                            if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                            {
                                Stream getResponse = resp.GetResponseStream();
                                StreamReader readStream = new StreamReader(getResponse);
                                String responseutf8 = readStream.ReadToEnd();
                                resp.Close();

                                System.Xml.XmlDocument responsexml = new System.Xml.XmlDocument();
                                responsexml.LoadXml(responseutf8);
                                addquery(responseutf8.ToString());
                                // Same 22-character extraction as in the grouped shipment method,
                                // and it throws the same way when the reply ends too soon after
                                // the marker.
                                if (responseutf8.Contains("|Creation of"))
                                {
                                    String toSearchw = "|Creation of";
                                    string result1w = string.Empty;
                                    int indexw = responseutf8.IndexOf(toSearchw);
                                    if (indexw >= 0)
                                    {
                                        result1w = responseutf8.Substring(indexw, 22);
                                        result1w = result1w.Replace("|Creation of ", "");
                                    }
                                    creatpi = result1w;
                                }
                                //Add database update 
                                try
                                {
                                    // Flags every row with this PONo, including rows that carry a
                                    // BatchNo, so CreateBatchPurchaseInvoiceEDI no longer selects
                                    // those rows afterwards.
                                    SqlCommand updateCommand = new SqlCommand("UPDATE XCARRIER_EDI_BATCH_STANDARD SET PIStatus='True' WHERE PONo=@pono", con3);
                                    updateCommand.Parameters.AddWithValue("@pono", command3.Tables[0].Rows[n]["PONo"].ToString());
                                    if (con3.State == System.Data.ConnectionState.Closed)
                                        con3.Open();
                                    updateCommand.ExecuteNonQuery();
                                    con3.Close();
                                }
                                catch (Exception ex)
                                {
                                    con3.Close();
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                                        using (partialinfolocpackoutl)
                                        {
                                            partialinfolocpackoutl.Write(ex.Message.ToString());
                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                }
                                bodyreq = "";
                                bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                bodyreq += "</callContext>" + Environment.NewLine;

                                // The tracking request is built from the same command6 rows, so
                                // its lines match the create request one for one.
                                bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWPOTRACK</publicName>" + Environment.NewLine;
                                bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                //POLINES
                                for (int a = 0; a < command6.Tables[0].Rows.Count; a++)
                                {
                                    bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command3.Tables[0].Rows[n]["PONo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command6.Tables[0].Rows[a]["ItemNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + command6.Tables[0].Rows[a]["Quantity"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZPOPLIN\">" + command6.Tables[0].Rows[a]["Line_No"].ToString() + "</FLD>" + Environment.NewLine;
                                    try
                                    {
                                        // Each line's own TrackingNo is sent as ZTRACKCODE.
                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command6.Tables[0].Rows[a]["TrackingNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    }
                                    catch (Exception ex)
                                    {

                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command6.Tables[0].Rows[n]["TrackingNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    }
                                    bodyreq += "</LIN>" + Environment.NewLine;
                                }
                                bodyreq += "</TAB>" + Environment.NewLine;
                                bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                bodyreq += "</wss:run>" + Environment.NewLine;
                                bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                addquery(bodyreq);
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\request";
                                    // Overwritten by the next tracking request for the same PONo.
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\Create_PO_Track_Request_" + command3.Tables[0].Rows[n]["PONo"].ToString() + ".xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(bodyreq);

                                    }
                                }
                                catch (Exception ex)
                                {
                                    System.Console.Write(ex.Message);
                                }


                                username = "WSVC";
                                password = "YOUR_WSVC_PASSWORD";
                                System.Net.HttpWebRequest req12 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                req12.Headers.Add("soapAction", "\"");
                                req12.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                req12.PreAuthenticate = true;
                                req12.Method = "POST";
                                req12.KeepAlive = true;
                                req12.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    Stream newStream = req12.GetRequestStream();
                                    byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                    newStream.Write(requestbytes, 0, requestbytes.Length);
                                    newStream.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                System.Net.HttpWebResponse resp1 = null;
                                try
                                {
                                    resp1 = (System.Net.HttpWebResponse)req12.GetResponse();
                                }
                                catch (Exception ex)
                                {
                                }

                                if (resp1 != null && resp1.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    getResponse = resp1.GetResponseStream();
                                    readStream = new StreamReader(getResponse);
                                    responseutf8 = readStream.ReadToEnd();
                                    resp1.Close();

                                    responsexml = new System.Xml.XmlDocument();
                                    responsexml.LoadXml(responseutf8);
                                    addquery(responseutf8.ToString());
                                    // Throws if resultXml is missing. PIStatus has already been
                                    // written, so the PO is not resent.
                                    result = responsexml.GetElementsByTagName("resultXml")[0].InnerText;
                                }
                            }

                        }


                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                        using (partialinfolocpackoutl)
                        {
                            partialinfolocpackoutl.Write(ex.Message.ToString());

                        }
                    }
                    catch (Exception exc)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                    StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                    using (partialinfolocpackoutl)
                    {
                        partialinfolocpackoutl.Write(ex.Message.ToString());

                    }
                }
                catch (Exception exc)
                {

                }
            }
        }
        /// <summary>
        /// Invoices EDI lines that belong to a batch. For each distinct BatchNo and InvoiceNo pair
        /// still lacking PIStatus, it loads the batch's pending lines and sends them to ZPWUPD when
        /// an invoice number is present, or to ZPW_PIHBT otherwise. After an HTTP 200 reply, it
        /// sets PIStatus='True' for the whole batch and sends the lines with their tracking numbers
        /// to ZPW_INBTRK. A batch listed with two invoice numbers is visited once per pair, but the
        /// later pass finds no pending lines if the earlier one succeeded.
        /// </summary>
        public void CreateBatchPurchaseInvoiceEDI()
        {
            try
            {
                string bodyreq = "";
                DataSet command3 = new DataSet();
                try
                {
                    string connectionstring3 = System.Configuration.ConfigurationManager.ConnectionStrings["XCarrier"].ConnectionString;
                    SqlConnection mySqlConnection3 = new SqlConnection(connectionstring3);
                    SqlConnection con3 = new SqlConnection(connectionstring3);

                    string query1 = "";
                    // One row per BatchNo and InvoiceNo pair among rows that are not yet flagged
                    // and do have a batch number.
                    query1 = "select distinct BatchNo, InvoiceNo from XCARRIER_EDI_BATCH_STANDARD where  PIStatus is NULL and not BatchNo is NULL group by InvoiceNo , batchno";
                    var firstSqlCommand3 = new SqlDataAdapter(query1, mySqlConnection3);
                    System.Console.Write(query1);
                    addquery(query1);
                    firstSqlCommand3.Fill(command3);
                    System.Console.Write(command3.Tables[0].Rows.Count.ToString());
                    addquery(command3.Tables[0].Rows.Count.ToString());
                    if (command3.Tables[0].Rows.Count > 0)
                    {
                        for (int n = 0; n < command3.Tables[0].Rows.Count; n++)
                        {
                            string query = "";
                            // Lines for the whole batch, whatever their InvoiceNo.
                            query = "select * from XCARRIER_EDI_BATCH_STANDARD where BatchNo=@batchno and PIStatus is NULL";
                            var firstSqlCommand6 = new SqlDataAdapter(query, mySqlConnection3);
                            firstSqlCommand6.SelectCommand.Parameters.AddWithValue("@batchno", command3.Tables[0].Rows[n]["BatchNo"].ToString());
                            DataSet command6 = new DataSet();
                            firstSqlCommand6.Fill(command6);
                            System.Console.Write(command6.Tables[0].Rows.Count.ToString());
                            // An empty line set skips both calls, for instance when an earlier
                            // pair in this same run already flagged the batch.
                            if (command6.Tables[0].Rows.Count > 0)
                            {
                                bodyreq = "";
                                bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                bodyreq += "</callContext>" + Environment.NewLine;

                                // With an invoice number the request goes to ZPWUPD. A null or
                                // empty InvoiceNo sends it to ZPW_PIHBT instead.
                                if (command3.Tables[0].Rows[n]["InvoiceNo"].ToString() != "")
                                    bodyreq += "<publicName xsi:type=\"xsd:string\">ZPWUPD</publicName>" + Environment.NewLine;
                                else
                                    bodyreq += "<publicName xsi:type=\"xsd:string\">ZPW_PIHBT</publicName>" + Environment.NewLine;
                                bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;

                                //POLINES
                                int count = 1;
                                for (int a = 0; a < command6.Tables[0].Rows.Count; a++)
                                {
                                    bodyreq += "<LIN NUM=\"" + count + "\">" + Environment.NewLine;

                                    // PONo is read from each line, so one batch request can cover
                                    // several purchase orders.
                                    bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command6.Tables[0].Rows[a]["PONo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMREF\" >" + command6.Tables[0].Rows[a]["ItemNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMLIN\" >" + command6.Tables[0].Rows[a]["Line_No"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "<FLD NAM=\"ZITMQTY\" >" + command6.Tables[0].Rows[a]["Quantity"].ToString() + "</FLD>" + Environment.NewLine;
                                    // ZBPRVCR is added only when the pair has an invoice number,
                                    // and then holds each line's own InvoiceNo.
                                    if(command3.Tables[0].Rows[n]["InvoiceNo"].ToString()!="")
                                    bodyreq += "<FLD NAM=\"ZBPRVCR\" >" + command6.Tables[0].Rows[a]["InvoiceNo"].ToString() + "</FLD>" + Environment.NewLine;
                                    bodyreq += "</LIN>" + Environment.NewLine;

                                    count++;
                                }
                                bodyreq += "</TAB>" + Environment.NewLine;
                                bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                bodyreq += "</wss:run>" + Environment.NewLine;
                                bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                addquery(bodyreq);
                                try
                                {
                                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\request";
                                    // Named by batch and loop index, e.g.
                                    // create_PI_request_B7_0.xml, in the same folder and pattern
                                    // that CreateBatchPurchaseInvoiceNew uses.
                                    StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\create_PI_request_" + command3.Tables[0].Rows[n]["BatchNo"].ToString() + "_" + n + ".xml");
                                    using (partialinfolocpackout)
                                    {
                                        partialinfolocpackout.Write(bodyreq);

                                    }
                                }
                                catch (Exception ex)
                                {

                                }


                                string result = null;
                                string username = "WSVC";
                                string password = "YOUR_WSVC_PASSWORD";
                                System.Net.HttpWebRequest req11 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                String encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                req11.Headers.Add("soapAction", "\"");
                                req11.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                req11.PreAuthenticate = true;
                                req11.Method = "POST";
                                req11.KeepAlive = true;
                                req11.ContentType = "text/xml;charset=UTF-8";

                                try
                                {
                                    Stream newStream = req11.GetRequestStream();
                                    byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                    newStream.Write(requestbytes, 0, requestbytes.Length);
                                    newStream.Close();
                                }
                                catch (Exception ex)
                                {
                                }

                                System.Net.HttpWebResponse resp = null;
                                try
                                {
                                    // A failed call is recorded over DeliveryEXCreatePI.xml and
                                    // leaves the batch unflagged for a later run.
                                    resp = (System.Net.HttpWebResponse)req11.GetResponse();
                                }
                                catch (Exception ex)
                                {
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                        StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\DeliveryEXCreatePI.xml");
                                        using (partialinfolocpackout)
                                        {
                                            partialinfolocpackout.Write(ex.Message.ToString());

                                        }
                                    }
                                    catch (Exception exc)
                                    {
                                    }
                                }

                                // As in the other methods, the HTTP 200 status alone allows the
                                // batch to be flagged.
                                if (resp != null && resp.StatusCode == System.Net.HttpStatusCode.OK)
                                {
                                    Stream getResponse = resp.GetResponseStream();
                                    StreamReader readStream = new StreamReader(getResponse);
                                    String responseutf8 = readStream.ReadToEnd();
                                    resp.Close();

                                    System.Xml.XmlDocument responsexml = new System.Xml.XmlDocument();
                                    responsexml.LoadXml(responseutf8);
                                    addquery(responseutf8.ToString());

                                    try
                                    {
                                        string plocpackoutl = @"C:\Quabenix\PurchaseInvoice\response";
                                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackoutl + "\\Create_PI_Response_" + command3.Tables[0].Rows[n]["BatchNo"].ToString() + "_" + n + ".xml");
                                        using (partialinfolocpackoutl)
                                        {
                                            partialinfolocpackoutl.Write(responseutf8.ToString());

                                        }
                                    }
                                    catch (Exception ex)
                                    {

                                    }
                                    try
                                    {
                                        // Flags all rows of the batch whatever their InvoiceNo,
                                        // which also removes them from any later pair for this
                                        // batch.
                                        SqlCommand updateCommand = new SqlCommand("UPDATE XCARRIER_EDI_BATCH_STANDARD SET PIStatus='True' WHERE BatchNo=@batchno", con3);
                                        updateCommand.Parameters.AddWithValue("@batchno", command3.Tables[0].Rows[n]["BatchNo"].ToString());
                                        if (con3.State == System.Data.ConnectionState.Closed)
                                            con3.Open();
                                        updateCommand.ExecuteNonQuery();
                                        con3.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                        con3.Close();
                                        try
                                        {
                                            string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                                            StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                                            using (partialinfolocpackoutl)
                                            {
                                                partialinfolocpackoutl.Write(ex.Message.ToString());
                                            }
                                        }
                                        catch (Exception exc)
                                        {
                                        }
                                    }

                                    //---------------------------trackingnumber
                                    bodyreq = "";
                                    bodyreq += @"<?xml version=""1.0"" encoding=""utf-8""?>" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Envelope xmlns:xsi=""http://www.w3.org/2001/XMLSchema-instance"" xmlns:xsd=""http://www.w3.org/2001/XMLSchema"" xmlns:soapenv=""http://schemas.xmlsoap.org/soap/envelope/"" xmlns:wss=""http://www.adonix.com/WSS"">" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Header/>" + Environment.NewLine;
                                    bodyreq += @"<soapenv:Body>" + Environment.NewLine;
                                    bodyreq += "<wss:run soapenv:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" + Environment.NewLine;

                                    bodyreq += "<callContext xsi:type=\"wss:CAdxCallContext\">" + Environment.NewLine;

                                    bodyreq += "<codeLang xsi:type=\"xsd:string\">ENG</codeLang>" + Environment.NewLine;
                                    bodyreq += "<codeUser xsi:type=\"xsd:string\">WSVC</codeUser>";
                                    bodyreq += "<password xsi:type=\"xsd:string\">YOUR_WSVC_PASSWORD</password>";
                                    bodyreq += "<poolAlias xsi:type=\"xsd:string\">PROD</poolAlias>" + Environment.NewLine;
                                    bodyreq += "<poolId xsi:type=\"xsd:string\"></poolId>" + Environment.NewLine;
                                    bodyreq += "<requestConfig xsi:type=\"xsd:string\"></requestConfig>" + Environment.NewLine;

                                    bodyreq += "</callContext>" + Environment.NewLine;

                                    // The batch's lines go to ZPW_INBTRK with their own
                                    // TrackingNo, and ZBATCH is left empty.
                                    bodyreq += "<publicName xsi:type=\"xsd:string\">ZPW_INBTRK</publicName>" + Environment.NewLine;
                                    bodyreq += "<inputXml xsi:type=\"xsd:string\">" + Environment.NewLine;
                                    bodyreq += "<![CDATA[<PARAM>" + Environment.NewLine;
                                    bodyreq += "<TAB ID=\"GRP1\">" + Environment.NewLine;
                                    //POLINES
                                    for (int a = 0; a < command6.Tables[0].Rows.Count; a++)
                                    {
                                        bodyreq += "<LIN NUM=\"" + (a + 1) + "\">" + Environment.NewLine;

                                        bodyreq += "<FLD NAM=\"ZPOHNUM\" >" + command6.Tables[0].Rows[a]["PONo"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZITMREF\" >" + command6.Tables[0].Rows[a]["ItemNo"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZTRACKCODE\" >" + command6.Tables[0].Rows[a]["TrackingNo"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZTDLQTY\" >" + command6.Tables[0].Rows[a]["Quantity"].ToString() + "</FLD>" + Environment.NewLine;
                                        bodyreq += "<FLD NAM=\"ZBATCH\"></FLD>" + Environment.NewLine;
                                        bodyreq += "</LIN>" + Environment.NewLine;
                                    }
                                    bodyreq += "</TAB>" + Environment.NewLine;
                                    bodyreq += "</PARAM>]]></inputXml>" + Environment.NewLine;

                                    bodyreq += "</wss:run>" + Environment.NewLine;
                                    bodyreq += "</soapenv:Body>" + Environment.NewLine;
                                    bodyreq += "</soapenv:Envelope>" + Environment.NewLine;
                                    addquery(bodyreq);
                                    try
                                    {
                                        string plocpackout = @"C:\Quabenix\BatchTrackNo\request";
                                        // Keyed by batch id only, so the next request for the same
                                        // batch overwrites this file.
                                        StreamWriter partialinfolocpackout = new StreamWriter(plocpackout + "\\Create_BatchTrack_Request_" + command3.Tables[0].Rows[n]["BatchNo"].ToString() + ".xml");
                                        using (partialinfolocpackout)
                                        {
                                            partialinfolocpackout.Write(bodyreq);

                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        System.Console.Write(ex.Message);
                                    }


                                    username = "WSVC";
                                    password = "YOUR_WSVC_PASSWORD";
                                    System.Net.HttpWebRequest req12 = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(System.Configuration.ConfigurationManager.AppSettings["WebServiceUrl"]);


                                    encodedCredentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes(username + ":" + password));
                                    req12.Headers.Add("soapAction", "\"");
                                    req12.Headers.Add("Authorization", "Basic " + encodedCredentials);
                                    req12.PreAuthenticate = true;
                                    req12.Method = "POST";
                                    req12.KeepAlive = true;
                                    req12.ContentType = "text/xml;charset=UTF-8";

                                    try
                                    {
                                        Stream newStream = req12.GetRequestStream();
                                        byte[] requestbytes = Encoding.UTF8.GetBytes(bodyreq);
                                        newStream.Write(requestbytes, 0, requestbytes.Length);
                                        newStream.Close();
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    System.Net.HttpWebResponse resp1 = null;
                                    try
                                    {
                                        // A failed tracking call is swallowed, and the batch stays
                                        // flagged.
                                        resp1 = (System.Net.HttpWebResponse)req12.GetResponse();
                                    }
                                    catch (Exception ex)
                                    {
                                    }

                                    if (resp1 != null && resp1.StatusCode == System.Net.HttpStatusCode.OK)
                                    {
                                        getResponse = resp1.GetResponseStream();
                                        readStream = new StreamReader(getResponse);
                                        responseutf8 = readStream.ReadToEnd();
                                        resp1.Close();

                                        responsexml = new System.Xml.XmlDocument();
                                        responsexml.LoadXml(responseutf8);
                                        addquery(responseutf8.ToString());
                                        // A reply lacking resultXml throws here after PIStatus is
                                        // already set, which ends the batch loop.
                                        result = responsexml.GetElementsByTagName("resultXml")[0].InnerText;

                                        try
                                        {
                                            string plocpackoutl = @"C:\Quabenix\BatchTrackNo\response";
                                            StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackoutl + "\\Create_BatchTrack_Response_" + command3.Tables[0].Rows[n]["BatchNo"].ToString() + ".xml");
                                            using (partialinfolocpackoutl)
                                            {
                                                // Only the resultXml text is saved, not the full
                                                // envelope.
                                                partialinfolocpackoutl.Write(result.ToString());

                                            }
                                        }
                                        catch (Exception ex)
                                        {

                                        }
                                    }

                                    //------------------------trackingnumber
                                }

                            }

                        }


                    }
                }
                catch (Exception ex)
                {
                    try
                    {
                        // The message replaces exceptionresult.xml, and any batches not yet
                        // reached wait for the next run.
                        string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                        StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                        using (partialinfolocpackoutl)
                        {
                            partialinfolocpackoutl.Write(ex.Message.ToString());

                        }
                    }
                    catch (Exception exc)
                    {

                    }
                }

            }
            catch (Exception ex)
            {
                try
                {
                    string plocpackout = @"C:\Quabenix\PurchaseInvoice\Exception";
                    StreamWriter partialinfolocpackoutl = new StreamWriter(plocpackout + "\\exceptionresult.xml");
                    using (partialinfolocpackoutl)
                    {
                        partialinfolocpackoutl.Write(ex.Message.ToString());

                    }
                }
                catch (Exception exc)
                {

                }
            }
        }
    }
}
