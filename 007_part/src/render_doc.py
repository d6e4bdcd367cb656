"""Builds the DOCX that ImageData.GenerateDocx asks for (needs python3-docx).

Usage: python3 render_doc.py <data file>
The data file holds KEY=VALUE lines: TEMPLATE, OUTPUT, IMAGE_COUNT, and IMAGE_PATH_i and
IMAGE_TEXT_i for each image i. The template's content stays; each image is added after it,
scaled down to the text width when wider, with its text below it.
"""
import sys

from docx import Document


def read_data(path):
    data = {}
    with open(path, encoding="utf-8") as f:
        for line in f:
            key, sep, value = line.rstrip("\r\n").partition("=")
            if sep:
                data[key] = value
    return data


def main():
    data = read_data(sys.argv[1])
    doc = Document(data["TEMPLATE"])
    section = doc.sections[-1]
    text_width = section.page_width - section.left_margin - section.right_margin
    for i in range(int(data["IMAGE_COUNT"])):
        path = data.get(f"IMAGE_PATH_{i}", "")
        text = data.get(f"IMAGE_TEXT_{i}", "")
        if path:
            picture = doc.add_picture(path)
            if picture.width > text_width:
                picture.height = int(picture.height * text_width / picture.width)
                picture.width = text_width
        if text:
            doc.add_paragraph(text)
    doc.save(data["OUTPUT"])


if __name__ == "__main__":
    main()
