// Stand-in for the mitedex data web service that DataConnection talks to. It keeps each table as
// <folder>/<table>.txt, one row a line with its fields tab-separated in wire order, and answers
// POST <prefix><table>/<action> (select, save, delete) with records in the wire format.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

namespace mitedex.stubs
{
    public class DataServer
    {
        //Field names of each table in wire order, field 0 being the key
        static Dictionary<string, string[]> tables = new Dictionary<string, string[]>
        {
            { "bank", "BankID AccountType BookDate Description Amount Balance AccountReference Posted BookDateFrom BookDateTo".Split(' ') },
            { "blacklist", "BlackListID Description".Split(' ') },
            { "chartofaccount", "AccountNumber AccountType".Split(' ') },
            { "employer", "EmployerID TradingName Reference Rate".Split(' ') },
            { "generalledger", "LedgerID LedgerDate AccountNumber Description Amount AccountType TransactionID".Split(' ') },
            { "invoice", "InvoiceID EmployerID InvoiceDate Description Reference Amount InvoiceType Posted".Split(' ') },
            { "unit", "UnitID EmployerID UnitDate Description Quantity UnitType".Split(' ') },
            { "enquirydocumentlink", "LinkID EnquiryID DocumentID Phase Details LinkDate LinkDateFrom LinkDateTo EnquiryCollection DocumentCollection".Split(' ') },
        };

        private HttpListener listener = new HttpListener();
        private string folder;

        public DataServer(string Prefix, string Folder)
        {
            folder = Folder;
            listener.Prefixes.Add(Prefix);
            listener.Start();
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://localhost:8085/";
            string folder = args.Length > 1 ? args[1] : "stubs/DataServer/data";
            DataServer server = new DataServer(prefix, folder);
            Console.WriteLine("Data server on {0}, tables in {1}", prefix, Path.GetFullPath(folder));
            server.Serve();
        }

        //Answers one request at a time until Stop
        public void Serve()
        {
            try
            {
                while (true) { Answer(listener.GetContext()); }
            }
            catch (Exception) when (!listener.IsListening) { }
        }

        public void Stop()
        {
            listener.Close();
        }

        void Answer(HttpListenerContext context)
        {
            string[] path = context.Request.Url.AbsolutePath.Trim('/').Split('/');
            string[] names;
            string reply = null;
            if (path.Length == 2 && tables.TryGetValue(path[0], out names))
            {
                string file = Path.Combine(folder, path[0] + ".txt");
                List<string[]> rows = File.Exists(file) ? File.ReadAllLines(file).Select(l => l.Split('\t')).ToList() : new List<string[]>();
                List<string[]> records = new StreamReader(context.Request.InputStream, Encoding.UTF8).ReadToEnd()
                    .Split('\u0003').Where(r => r.StartsWith("\u0002")).Select(r => r.Substring(1).Split('\u001F')).ToList();
                switch (path[1])
                {
                    case "select":
                        reply = String.Concat(rows.Where(row => Matches(names, row, records[0])).Select(row => Record(row)));
                        break;
                    case "save":
                        reply = Save(rows, records);
                        break;
                    case "delete":
                        int count = rows.Count;
                        rows.RemoveAll(row => records.Any(r => r[0] == row[0]));
                        reply = Record(0, 0, count - rows.Count, 0, "");
                        break;
                }
                if (path[1] == "save" || path[1] == "delete") { File.WriteAllLines(file, rows.Select(row => String.Join("\t", row))); }
            }
            byte[] body = Encoding.UTF8.GetBytes(reply ?? "");
            context.Response.StatusCode = reply == null ? 404 : 200;
            context.Response.ContentType = "text/plain; charset=utf-8";
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.Close();
        }

        static string Record(params object[] Fields)
        {
            return "\u0002" + String.Join("\u001F", Fields) + "\u0003";
        }

        //Each non-empty filter field must match: XFrom and XTo bound X, XCollection lists XID,
        //any other field is equal
        static bool Matches(string[] names, string[] row, string[] filter)
        {
            for (int i = 0; i < names.Length; i++)
            {
                string name = names[i], value = filter[i];
                if (value == "") { continue; }
                if (name.EndsWith("From") ? String.CompareOrdinal(row[Array.IndexOf(names, name.Remove(name.Length - 4))], value) < 0
                    : name.EndsWith("To") ? String.CompareOrdinal(row[Array.IndexOf(names, name.Remove(name.Length - 2))], value) > 0
                    : name.EndsWith("Collection") ? !value.Split(',').Contains(row[Array.IndexOf(names, name.Replace("Collection", "ID"))])
                    : row[i] != value) { return false; }
            }
            return true;
        }

        //A record with an empty key gets the largest key + 1; one with a key replaces that row or
        //is added
        static string Save(List<string[]> rows, List<string[]> records)
        {
            ulong inserted = 0, updated = 0, insertid = 0, key;
            foreach (string[] record in records)
            {
                if (record[0] == "")
                {
                    record[0] = (rows.Select(row => ulong.TryParse(row[0], out key) ? key : 0).DefaultIfEmpty(0UL).Max() + 1).ToString();
                    if (insertid == 0) { insertid = ulong.Parse(record[0]); }
                }
                int at = rows.FindIndex(row => row[0] == record[0]);
                if (at < 0) { rows.Add(record); inserted++; }
                else { rows[at] = record; updated++; }
            }
            return Record(inserted, updated, 0, insertid, "");
        }
    }
}
