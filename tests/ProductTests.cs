/*
 * Tests the product side of Dradetix against the built assembly. License activation must refuse
 * both non-codes and codes that the embedded public key does not accept. The free edition must
 * lock exactly the four shape tools, and the icons and the key must be embedded.
 */
using System.Collections;
using System.Resources;
using System.Text;

namespace Dradetix.Tests;

public class ProductTests
{
    private static readonly System.Reflection.Assembly Program = typeof(LicenseManager).Assembly;

    private static string PublicKey()
    {
        using var reader = new StreamReader(Program.GetManifestResourceStream("Dradetix.Assets.license-public.pem")!);
        return reader.ReadToEnd();
    }

    /// <summary>
    /// This is URL-safe base64 with the padding dropped: bytes FB FF encode as "+/8=", which
    /// becomes "-_8".
    /// </summary>
    private static string Base64Url(byte[] bytes) =>
        Convert.ToBase64String(bytes).TrimEnd('=').Replace('+', '-').Replace('/', '_');

    [Fact]
    public void ActivationRefusesCodesTheShippedKeyDidNotSign()
    {
        string path = TestSetup.TempPath("license.txt");
        var license = new LicenseManager(path, PublicKey());
        var now = DateTimeOffset.UtcNow;
        string claims = $$"""{"product":"dradetix-pro","licenseId":"{{Guid.NewGuid()}}","issuedAt":"{{now:O}}","expiresAt":"{{now.AddMonths(6):O}}"}""";
        // The code has the same three dot-separated parts as a real one, with valid claims, but
        // its signature bytes were not made with the matching private key.
        string forged = $"DRADETIX1.{Base64Url(Encoding.UTF8.GetBytes(claims))}.{Base64Url(new byte[64])}";

        foreach (string code in new[] { "not a code", forged })
        {
            Assert.False(license.TryActivate(code, out string error));
            Assert.Equal("invalidCode", error);
        }

        Assert.False(license.IsActive);
        // A refused code must leave the edition inactive and must write no license file.
        Assert.False(File.Exists(path));
    }

    [Fact]
    public void FreeEditionLocksOnlyTheShapeTools()
    {
        ToolMode[] shapes = { ToolMode.Line, ToolMode.Arrow, ToolMode.Rectangle, ToolMode.Ellipse };

        Assert.False(ProductEdition.IsPro);
        foreach (ToolMode mode in Enum.GetValues<ToolMode>())
            Assert.Equal(!shapes.Contains(mode), ProductEdition.CanUse(mode));
    }

    [Fact]
    public void TheAssemblyCarriesTheIconsTheTrayIconAndTheLicenceKey()
    {
        using var reader = new ResourceReader(Program.GetManifestResourceStream("Dradetix.g.resources")!);
        var names = new List<string>();
        IDictionaryEnumerator entries = reader.GetEnumerator();
        while (entries.MoveNext()) names.Add((string)entries.Key);

        Assert.Contains("assets/icons.baml", names);
        Assert.Contains("assets/dradetix.ico", names);
        // The PEM key is a separate manifest resource, not an entry inside the compiled WPF
        // resources.
        Assert.Contains("Dradetix.Assets.license-public.pem", Program.GetManifestResourceNames());
    }
}
