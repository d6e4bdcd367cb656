using System.Diagnostics;
using System.IO.Compression;
using Xunit;

// ImageData runs render_doc.py and convert_to_pdf.py from the working directory: the test's
// output folder, where the build copies them. Needs python3 with python3-docx, and LibreOffice.
public class ImageDataTests : IDisposable
{
    private const string RedPng = "iVBORw0KGgoAAAANSUhEUgAAAAIAAAACCAIAAAD91JpzAAAAEElEQVR4nGM4wcAARAwQCgAZDgMhfGVi9QAAAABJRU5ErkJggg==";
    /// <summary>
    /// xUnit builds a new instance for each test, so every test gets a fresh folder, which Dispose
    /// deletes.
    /// </summary>
    private readonly string _dir = Directory.CreateTempSubdirectory("docbuilder_").FullName;
    private readonly string _out;

    public ImageDataTests()
    {
        // Output has a folder of its own, so the tests can count exactly what GenerateDocument
        // leaves behind.
        _out = Directory.CreateDirectory(Path.Combine(_dir, "out")).FullName;
        File.WriteAllBytes(Path.Combine(_dir, "a.png"), Convert.FromBase64String(RedPng));
        // Both images hold the same bytes; only their captions tell them apart.
        File.WriteAllBytes(Path.Combine(_dir, "b.png"), Convert.FromBase64String(RedPng));
        // The template is an empty document saved by python-docx, and it must exist before any
        // test runs.
        var python = Process.Start("python3", new[] { "-c", "import docx, sys; docx.Document().save(sys.argv[1])", Path.Combine(_dir, "template.docx") })!;
        python.WaitForExit();
    }

    public void Dispose() => Directory.Delete(_dir, true);

    private ImageData Data(string type, string template = "template.docx") => new ImageData
    {
        TemplatePath = Path.Combine(_dir, template),
        DestinationPath = _out,
        OutputType = type,
        Images = new List<Image>
        {
            new Image { path = Path.Combine(_dir, "a.png"), Text = "First caption" },
            new Image { path = Path.Combine(_dir, "b.png"), Text = "Second caption" },
        },
    };

    [Fact]
    public void Docx_HoldsEachImageWithItsText()
    {
        string result = Data("DOCX").GenerateDocument();

        Assert.EndsWith(".docx", result);
        using var zip = ZipFile.OpenRead(result);
        string body = new StreamReader(zip.GetEntry("word/document.xml")!.Open()).ReadToEnd();
        // Two embedded pictures split the body into three parts.
        Assert.Equal(3, body.Split("<pic:pic>").Length);
        Assert.True(body.IndexOf("First caption") < body.IndexOf("Second caption"));
        Assert.Single(Directory.GetFiles(_out));   // the data file is gone
    }

    [Fact]
    public void Pdf_IsConvertedAndTheDocxRemoved()
    {
        string result = Data("PDF").GenerateDocument();

        Assert.EndsWith(".pdf", result);
        // A PDF file starts with "%PDF".
        Assert.StartsWith("%PDF", File.ReadAllText(result)[..8]);
        // Only the PDF is left; the intermediate docx has been removed.
        Assert.Equal(new[] { result }, Directory.GetFiles(_out));
    }

    [Fact]
    public void Both_ReturnsADocxAndAPdfThatBothExist()
    {
        // BOTH returns the two paths joined by '|', with the docx first.
        string[] paths = Data("BOTH").GenerateDocument().Split('|');

        Assert.Equal(2, paths.Length);
        Assert.EndsWith(".docx", paths[0]);
        Assert.EndsWith(".pdf", paths[1]);
        Assert.All(paths, p => Assert.True(File.Exists(p), p));
    }

    [Fact]
    public void MissingTemplate_ReturnsTheErrorAndWritesNothing()
    {
        // A missing template comes back as an error string, not an exception.
        Assert.Equal("Error: Template file not found.", Data("PDF", "none.docx").GenerateDocument());
        Assert.Empty(Directory.GetFiles(_out));
    }
}
