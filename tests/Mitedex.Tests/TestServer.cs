using System;
using System.Configuration;
using System.IO;
using System.Threading;
using mitedex.stubs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The stand-in data server at the tests' DataServer address, on a temporary copy of its shipped data
class TestServer : IDisposable
{
    public readonly string Folder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    readonly DataServer server;
    DataServer chart;

    public TestServer()
    {
        Directory.CreateDirectory(Folder);
        foreach (string file in Directory.GetFiles(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data")))
        {
            File.Copy(file, Path.Combine(Folder, Path.GetFileName(file)));
        }
        server = new DataServer(ConfigurationManager.AppSettings["DataServer"], Folder);
        new Thread(server.Serve) { IsBackground = true }.Start();
    }

    // Holds the chart of accounts' replies back for a second and a half, so that the other tables
    // come in first
    public void SlowChart()
    {
        chart = new DataServer(ConfigurationManager.AppSettings["DataServer"] + "chartofaccount/", Folder);
        new Thread(() => { Thread.Sleep(1500); chart.Serve(); }) { IsBackground = true }.Start();
    }

    public string[] Rows(string Table)
    {
        string file = Path.Combine(Folder, Table + ".txt");
        return File.Exists(file) ? File.ReadAllLines(file) : new string[0];
    }

    public void Write(string Table, params string[] Rows)
    {
        File.WriteAllLines(Path.Combine(Folder, Table + ".txt"), Rows);
    }

    public void Dispose()
    {
        server.Stop();
        if (chart != null) { chart.Stop(); }
        Directory.Delete(Folder, true);
    }
}
