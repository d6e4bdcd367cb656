"""Converts the DOCX that ImageData.GeneratePdf hands it into a PDF in the destination folder
with LibreOffice headless (Debian: libreoffice-writer) and prints the PDF's path.

Usage: python3 convert_to_pdf.py <destination folder> <docx>
"""
import os
import pathlib
import shutil
import subprocess
import sys
import tempfile


def main():
    destination, docx = sys.argv[1], sys.argv[2]
    # An own LibreOffice profile per run, so that runs at the same time do not hand over to each other.
    profile = tempfile.mkdtemp(prefix="convert_to_pdf_")
    try:
        subprocess.run(["soffice", "-env:UserInstallation=" + pathlib.Path(profile).as_uri(),
                        "--headless", "--convert-to", "pdf", "--outdir", destination, docx],
                       stdout=subprocess.DEVNULL, check=True)
    finally:
        shutil.rmtree(profile, ignore_errors=True)
    pdf = os.path.join(destination, os.path.splitext(os.path.basename(docx))[0] + ".pdf")
    if not os.path.isfile(pdf):
        sys.exit("PDF conversion failed: " + docx)
    print(pdf)


if __name__ == "__main__":
    main()
