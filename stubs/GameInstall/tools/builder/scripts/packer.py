# Stand-in for the game's UI packer (tools/builder/scripts/packer.py, not to be had), which the
# mission editor runs from the game install's folder: for each platform folder data_* of each game
# folder beside tools/, it packs the ui_data.xml of every mission (missions/GROUP/NAME/) into
# missions/ui_packed.xml: <UIPacked> holding each mission's <Mission> element with its
# group="GROUP" and id="NAME". Without any ui_data.xml it fails with exit code 1.
import glob
import os
import sys
import xml.etree.ElementTree as ET

packed = 0
for missions in sorted(glob.glob(os.path.join("*", "data_*", "missions"))):
    root = ET.Element("UIPacked")
    for ui_data in sorted(glob.glob(os.path.join(missions, "*", "*", "ui_data.xml"))):
        mission = ET.parse(ui_data).getroot()
        folder = os.path.dirname(ui_data)
        mission.set("group", os.path.basename(os.path.dirname(folder)))
        mission.set("id", os.path.basename(folder))
        root.append(mission)
    if len(root) > 0:
        ET.ElementTree(root).write(os.path.join(missions, "ui_packed.xml"), encoding="utf-8", xml_declaration=True)
        print("packed %d mission(s) into %s" % (len(root), os.path.join(missions, "ui_packed.xml")))
        packed += len(root)
if packed == 0:
    sys.exit("no missions/GROUP/NAME/ui_data.xml in %s" % os.getcwd())
