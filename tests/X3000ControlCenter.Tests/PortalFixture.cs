using System;
using System.IO;
using PelrivexPortal;
using Xunit;

/// <summary>
/// Runs the portal stand-in on the App.config's PortalUrl (127.0.0.1:18731) for the tests of the "Portal" collection;
/// they drop their packages into Folder as {productId}\{version}.zip. Outside that collection nothing listens there.
/// </summary>
[CollectionDefinition("Portal")]
public class PortalFixture : ICollectionFixture<PortalFixture>, IDisposable
{
    private readonly PortalServer _server;

    public string Folder { get; } = Path.Combine(Path.GetTempPath(), "X3000Portal" + Guid.NewGuid().ToString("N"));

    public PortalFixture()
    {
        Directory.CreateDirectory(Folder);
        _server = new PortalServer(Folder, 18731);
        _server.Start();
    }

    public void Dispose()
    {
        _server.Dispose();
        Directory.Delete(Folder, true);
    }
}
