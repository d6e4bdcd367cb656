/*
 * Builds a document from a template and a list of images by writing their paths and texts to a
 * timestamped key=value data file and running a Python script on it, and can convert the result to
 * PDF with a second script. GenerateDocument picks the route from OutputType, and GeneratePdf runs
 * GenerateDocx first. Every method returns a string that is either a file path or an error or
 * exception message, so callers can tell them apart only by content. The scripts and the venv
 * check are resolved against the current working directory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

public class ImageData
{
    public List<Image> Images { get; set; }
    public string DestinationPath { get; set; }
    public string TemplatePath { get; set; }
    public string OutputType { get; set; }  // "DOCX", "PDF", or "BOTH"

    public string GenerateDocument()
    {
        // For "BOTH", GenerateDocx runs here and again inside GeneratePdf, so two DOCX files with
        // different timestamps are written, and the two results are joined with "|". A null or
        // unrecognised OutputType falls back to DOCX.
        return OutputType switch
        {
            "DOCX" => GenerateDocx(),
            "PDF" => GeneratePdf(),
            "BOTH" => GenerateDocx() + "|" + GeneratePdf(),
            _ => GenerateDocx()  // Default
        };
    }

    public string GenerateDocx()
    {
        try
        {
            // Validation
            if (!File.Exists(TemplatePath))
                return "Error: Template file not found.";

            if (string.IsNullOrEmpty(DestinationPath))
                return "Error: Destination path not specified.";

            // Millisecond precision keeps names from successive calls apart, giving names like
            // output_<date>_<time>_<ms>.docx.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss_fff");
            string finalDocPath = Path.Combine(DestinationPath, $"output_{timestamp}.docx");

            // Create data file
            string dataFile = Path.Combine(DestinationPath, $"document_data_{timestamp}.txt");
            
            using (StreamWriter sw = new StreamWriter(dataFile))
            {
                sw.WriteLine($"TEMPLATE={TemplatePath}");
                sw.WriteLine($"OUTPUT={finalDocPath}");
                // A null Images list throws here, and the outer catch turns that into an
                // "Exception: ..." string.
                sw.WriteLine($"IMAGE_COUNT={Images.Count}");
                
                for (int i = 0; i < Images.Count; i++)
                {
                    // Both keys share the index i, so the script can pair each path with its text,
                    // and null values are written as empty.
                    sw.WriteLine($"IMAGE_PATH_{i}={Images[i].path ?? ""}");
                    sw.WriteLine($"IMAGE_TEXT_{i}={Images[i].Text ?? ""}");
                }
            }

            // Python path
            string pythonPath = "python3";
            // Both directory checks are relative to the working directory, so a local venv
            // interpreter is preferred over python3 on PATH.
            if (Directory.Exists("venv/bin") || Directory.Exists("venv/Scripts"))
            {
                pythonPath = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? "venv\\Scripts\\python.exe"
                    : "venv/bin/python3";
            }

            // Starte Python-Script
            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = pythonPath;
            psi.ArgumentList.Add("render_doc.py");
            psi.ArgumentList.Add(dataFile);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.WorkingDirectory = Directory.GetCurrentDirectory();

            using (Process process = Process.Start(psi)!)
            {
                // Stderr is drained asynchronously while stdout is read, so a full stderr pipe
                // cannot block the child while this thread waits on stdout.
                var errorRead = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                string error = errorRead.Result;
                process.WaitForExit();

                // The data file is removed whether or not the script succeeded, and a failed
                // delete is ignored.
                try { File.Delete(dataFile); } catch { }

                // Success is judged only by whether the expected output file exists, not by the
                // exit code or the script's output.
                if (!File.Exists(finalDocPath))
                {
                    return "Error creating document.";
                }

                return finalDocPath;
            }
        }
        catch (Exception ex)
        {
            return $"Exception: {ex.Message}";
        }
    }

    public string GeneratePdf()
    {
        try
        {
            // First generate DOCX
            string docxResult = GenerateDocx();
            // An error message is never an existing file, so this check separates a failure from a
            // path and passes the message through unchanged.
            if (!File.Exists(docxResult))
                return docxResult; // Return error

            // Convert to PDF
            string pythonPath = "python3";
            if (Directory.Exists("venv/bin") || Directory.Exists("venv/Scripts"))
            {
                pythonPath = Environment.OSVersion.Platform == PlatformID.Win32NT
                    ? "venv\\Scripts\\python.exe"
                    : "venv/bin/python3";
            }

            ProcessStartInfo psi = new ProcessStartInfo();
            psi.FileName = pythonPath;
            psi.ArgumentList.Add("convert_to_pdf.py");
            psi.ArgumentList.Add(DestinationPath);
            psi.ArgumentList.Add(docxResult);
            psi.UseShellExecute = false;
            psi.RedirectStandardOutput = true;
            psi.RedirectStandardError = true;
            psi.CreateNoWindow = true;
            psi.WorkingDirectory = Directory.GetCurrentDirectory();

            using (Process process = Process.Start(psi)!)
            {
                var errorRead = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                errorRead.Wait();
                process.WaitForExit();

                // The conversion script reports the PDF path on stdout, and Trim strips the
                // trailing newline before the existence check.
                string pdfPath = output.Trim();
                if (File.Exists(pdfPath))
                {
                    // Clean up DOCX
                    try { File.Delete(docxResult); } catch { }
                    return pdfPath;
                }
                else
                {
                    return "PDF conversion failed.";
                }
            }
        }
        catch (Exception ex)
        {
            return $"Exception: {ex.Message}";
        }
    }
}
