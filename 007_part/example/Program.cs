// Short example of the document builder (007_part): builds a DOCX, a PDF and both from a
// template and two images, then asks once more with a template that does not exist.
// Usage: DocumentBuilder.Example <template.docx> <destination folder> <image 1> <image 2>
using System;
using System.Collections.Generic;
using System.IO;

if (args.Length != 4)
{
    Console.Error.WriteLine("Usage: DocumentBuilder.Example <template.docx> <destination folder> <image 1> <image 2>");
    return 1;
}
string template = Path.GetFullPath(args[0]), destination = Path.GetFullPath(args[1]);
var images = new List<Image>
{
    new Image { path = Path.GetFullPath(args[2]), Text = "Image 1: " + Path.GetFileName(args[2]) },
    new Image { path = Path.GetFullPath(args[3]), Text = "Image 2: " + Path.GetFileName(args[3]) },
};
// ImageData runs render_doc.py and convert_to_pdf.py from the working directory; the build puts them here.
Directory.SetCurrentDirectory(AppContext.BaseDirectory);

foreach (string type in new[] { "DOCX", "PDF", "BOTH" })
{
    var data = new ImageData { Images = images, TemplatePath = template, DestinationPath = destination, OutputType = type };
    Console.WriteLine($"{type}: {data.GenerateDocument()}");
}
var missing = new ImageData { Images = images, TemplatePath = template + ".missing", DestinationPath = destination, OutputType = "DOCX" };
Console.WriteLine($"DOCX, missing template: {missing.GenerateDocument()}");
return 0;
