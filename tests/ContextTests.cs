/*
 * Calls ZenvafenAppContext and MobUtils directly, without the app's pages. xUnit builds a new
 * instance for each test, so each test gets a new temp storage file and a freshly initialized
 * context over MobileDeviceImpl, and starts with nothing stored. The tests check domain discovery
 * against an in-process TunnelServer, then saving and loading of account tree roots, app keys and
 * the stored configuration.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Obvino.Proto;
using Obvino.Proto.CanonicalCrypto;
using Obvino.Proto.Crypto;
using Obvino.Proto.Discovery;
using Obvino.Proto.Zenvafen.Api;
using Obvino.Shared.Core;
using QrsApp.MobileDevice;
using Xamarin.Essentials;
using Xunit;
using Zenvafen.Discovery.Client;
using Zenvafen.MobileClient;
using Zenvafen.MobileClient.Context;
using Zenvafen.Tunnel;

// The context and utility calls of Zenvafen.MobileClient, through ZenvafenAppContext over the app's MobileDeviceImpl.
public class ContextTests
{
    private readonly ZenvafenAppContext _context;

    public ContextTests()
    {
        SecureStorage.FilePath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".json");
        _context = new ZenvafenAppContext(new MobileDeviceImpl());
        _context.Init();
    }

    [Fact]
    public async Task InitDomainAsyncPointsTheTunnelClientAtTheDiscoveredServer()
    {
        var port = TunnelTests.FreePort();
        var url = $"http://127.0.0.1:{port}/";
        // The server maps qrs.example to its own URL, so discovery answers with that URL as
        // BlindServiceUri and the tunnel client is pointed back at the same server, which the
        // IsServiceUp call then reaches.
        var server = TunnelServer.Start(port, "qrs.example=" + url);
        try
        {
            // Instance is static and shared by the whole process, so its BaseUrl is set here to
            // the test server before discovery is used.
            DiscoveryClient.Instance.BaseUrl = url;
            Assert.True((await _context.InitDomainAsync("qrs.example")).IsSuccess());
            Assert.Equal(url, _context.BlindClient.BaseUrl);
            Assert.True(await _context.BlindClient.IsServiceUp());

            // A domain that the server does not know gives an error result whose message names the
            // domain.
            var unknown = await _context.InitDomainAsync("other.example");
            Assert.True(unknown.IsError());
            Assert.Contains("other.example", unknown.Message);
        }
        finally
        {
            // Stopped in finally so that a failing assertion does not leave the server running on
            // its port.
            await server.StopAsync();
        }
    }

    [Fact]
    public void AccountTreeRootIsSavedAndLoaded()
    {
        Assert.Null(MobUtils.LoadTreeRoot("app1"));
        var accountSym = CryptoUtils.GetRandomSymKey();
        var tree = MobUtils.CreateTreeRoot(accountSym, "app1");
        var trunk = MobUtils.CreateTreeTrunk(tree);
        Assert.Contains(trunk, tree.Root.Children);

        MobUtils.SaveTreeRoot("app1", tree);
        var loaded = MobUtils.LoadTreeRoot("app1");
        Assert.Equal(tree.Root.UserKey.Id, loaded.Root.UserKey.Id);
        Assert.Equal("AccountSym", loaded.Root.UserKey.KeyName);
        Assert.Equal(accountSym.Key, ProtoBase.Parse<CryptoKey>(loaded.Root.KeyObject.DataBytes).Key);

        // Saving throws ApplicationException when the root key's colour is changed to BK, and
        // again when it is back to OR but its level is set to 1.
        tree.Root.UserKey.KeyColor = "BK";
        Assert.Throws<ApplicationException>(() => MobUtils.SaveTreeRoot("app1", tree));
        tree.Root.UserKey.KeyColor = "OR";
        tree.Root.UserKey.Lev = 1;
        Assert.Throws<ApplicationException>(() => MobUtils.SaveTreeRoot("app1", tree));
    }

    [Fact]
    public void AppKeysAreWrappedAndStored()
    {
        var accountSym = CryptoUtils.GetRandomSymKey();
        var pair = CryptoUtils.GetRandomAsymKeyPair();
        // The wrapped key is the key pair as TypedData, sym-encrypted under the account key;
        // decrypting it with accountSym recovers the same public key.
        var wrapped = MobUtils.CreateWrappedAccountAsym(pair, accountSym);
        var typed = ProtoBase.Parse<TypedData>(CryptoUtils.SymDecrypt(SymEncryptedBytes.Create(wrapped.WrappedKey), accountSym));
        Assert.Equal(pair.PublicKey, ProtoBase.Parse<EccKeyPair>(typed.DataBytes).PublicKey);

        // The stored root holds the key derived from the account key for app2, not the account key
        // itself, under the id that was passed in.
        MobUtils.SaveAppAccountSym(accountSym, "app2", "id-2");
        var root = MobUtils.LoadUserKeyRoot("app2");
        Assert.Equal("id-2", root.UserKey.Id);
        Assert.Equal(CryptoUtils.DeriveAppAccountSymKey(accountSym, "app2").Key, ProtoBase.Parse<CryptoKey>(root.KeyObject.DataBytes).Key);

        MobUtils.SaveAppUserSym(accountSym, "app2", "user-2");
        // The AppUserSym id is stored under the key app__app2__AppUserSym_Id and read back through
        // SecureStorageGet.
        Assert.Equal("user-2", MobUtils.SecureStorageGet("app__app2__AppUserSym_Id"));
    }

    [Fact]
    public void ObvinoConfigurationIsSavedAndLoaded()
    {
        // Nothing is stored before saving, so loading gives null.
        Assert.Null(MobUtils.LoadObvinoConfiguration());
        MobUtils.SaveObvinoConfiguration(new ObvinoConfiguration { ZenvafenConfiguration = new ZenvafenConfiguration { BlindServiceUri = "http://127.0.0.1:1/" } });
        Assert.Equal("http://127.0.0.1:1/", MobUtils.LoadObvinoConfiguration().ZenvafenConfiguration.BlindServiceUri);
    }

    [Fact]
    public void CreateRandomKeyFollowsTheKeySpec()
    {
        // The algorithm in the KeySpec picks the result type: AES yields a CryptoKey and EC an
        // EccKeyPair, checked here by the DataType name.
        Assert.Equal(nameof(CryptoKey), _context.CreateRandomKey(new KeySpec { KeyAlgo = "AES" }).DataType);
        Assert.Equal(nameof(EccKeyPair), _context.CreateRandomKey(new KeySpec { KeyAlgo = "EC" }).DataType);
    }
}
