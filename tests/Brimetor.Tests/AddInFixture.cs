using Brimetor.Calendrier.ExcelAddIn;
using Xunit;

namespace Brimetor.Tests;

/// <summary>
/// The add-in opened in the test process, as Excel opens it, with its files in a temporary folder
/// (Mono takes LocalApplicationData from XDG_DATA_HOME). Its state is static, so the tests that
/// use it run one after the other.
/// </summary>
public sealed class AddInFixture : IDisposable
{
    public AddInFixture()
    {
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Folder);
        AddIn.AutoOpen();
    }

    public string Folder { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())).FullName;

    public AddIn AddIn { get; } = new();

    public string DataFolder => Path.Combine(Folder, "Brimetor", "Calendrier.ExcelAddIn");

    public void Dispose()
    {
        AddIn.AutoClose();
        Directory.Delete(Folder, true);
    }
}

[CollectionDefinition(nameof(AddInFixture))]
public sealed class AddInCollection : ICollectionFixture<AddInFixture>;
