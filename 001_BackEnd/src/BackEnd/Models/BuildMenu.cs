/*
 * Shapes used for the building menu: flat rows carrying building, main-system, sub-system and
 * floor tags side by side, a nested tree from building down to floors, per-sub-system left and
 * right display settings, and floor link rows. The input classes chain by inheritance, so
 * MenuInfloor carries the building and main-system tags from SubListIn, the sub-system tag from
 * MenuIn and its own floor list.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    /// <summary>
    /// Each row repeats the building and main-system columns for every sub system. The b, m and s
    /// prefixes pair each name and priority with the building, main-system or sub-system tag next
    /// to it.
    /// </summary>
    public class BuildingMenuRawData
    {
        public string building_tag { get; set; }
        public string bFull_name { get; set; }
        public int bPriority { get; set; }
        public string main_system_tag { get; set; }
        public string mFull_name { get; set; }
        public int mPriority { get; set; }
        public string sub_system_tag { get; set; }
        public string sFull_name { get; set; }
        public int sPriority { get; set; }
        
    }

    /// <summary>
    /// Top of the nested tree: each building holds a list of main systems, each of those holds sub
    /// systems, and each sub system holds floors. The lists are plain properties and stay null
    /// until something assigns them.
    /// </summary>
    public class BuildingCollapse: Actor
    {
        public string Building_tag { get; set; }
        public string Full_name { get; set; }
        public string Ip_address { get; set; }
        public int Priority { get; set; }
        public List<Main_system> Main_systems { get; set; }
    }
    public class Main_system
    {
        public string Main_system_tag { get; set; }
        public string Full_name { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Code is a free string that is not used anywhere else in these models.
        /// </summary>
        public string Code { get; set; }
        public List<Sub_system> Sub_systems { get; set; }
    }
    public class Sub_system
    {
        public string Sub_system_tag { get; set; }
        public string Full_name { get; set; }
        public int Priority { get; set; }
        /// <summary>
        /// Drawing and Icon_click are byte flags, as are the left and right fields of the same
        /// names in BuildMenu.
        /// </summary>
        public byte Drawing { get; set; }
        public byte Icon_click { get; set; }
        public string Icon_click_url { get; set; }
        public string System_url { get; set; }
        public List<Floor> Floors { get; set; }
    }

    public class Floor {
        public string Floor_tag { get; set; }
        public string Full_name { get; set; }
        public string InitMapName { get; set; }
        public string Floor_map_name { get; set; }
        public int Priority { get; set; }
    }

    /// <summary>
    /// fPriority is a string while Priority is an int. Ordering by fPriority therefore compares
    /// text, so "10" sorts before "9".
    /// </summary>
    public class SubSystemFloorRawData
    {
        public string id{ get; set; }
        public string building_tag { get; set; }
        public string main_system_tag { get; set; }
        public string sub_system_tag { get; set; }
        public string Floor_tag { get; set; }
        public string fFull_name { get; set; }
        public string InitMapName { get; set; }
        public string Floor_map_name { get; set; }
        public string fPriority { get; set; }
        public int Priority { get; set; }
    }


    /// <summary>
    /// One stored menu setting per building, main system and sub system. Every display setting
    /// comes twice, with a left_ and a right_ prefix, and each side has the same set of fields:
    /// drawing, icon click with URL and size, system URL, riser diagram URL, and planimetric click
    /// with a floor GUID.
    /// </summary>
    public class BuildMenu: Actor // : //DB tables
    {
        public string building_tag { get; set; }
        public string main_system_tag { get; set; }
        public string sub_system_tag { get; set; }
        public byte left_drawing { get; set; }
        public byte left_icon_click { get; set; }
        public string left_icon_click_url { get; set; }
        public int left_icon_click_url_width { get; set; }
        public int left_icon_click_url_height { get; set; }
        public string left_system_url { get; set; }
        public string left_riser_diagram_url { get; set; }
        public byte left_planimetric_click { get; set; }
        public string left_planimetric_floor_guid { get; set; }
        public byte right_drawing { get; set; }
        public byte right_icon_click { get; set; }
        public string right_icon_click_url { get; set; }
        public int right_icon_click_url_width { get; set; }
        public int right_icon_click_url_height { get; set; }
        public string right_system_url { get; set; }
        public string right_riser_diagram_url { get; set; }
        public byte right_planimetric_click { get; set; }
        public string right_planimetric_floor_guid { get; set; }

    }


    /// <summary>
    /// Adds only a display-name string for the sub-system GUID to the stored fields.
    /// </summary>
    public class BuildMenuAddSub: BuildMenu
    {
        public string sub_system_guid_name { get; set; }
    }
    
    /// <summary>
    /// Input filter selecting the sub systems under one main system of one building.
    /// </summary>
    public class SubListIn
    {
        public string main_system_tag { get; set; }
        public string building_tag { get; set; }
    }

    /// <summary>
    /// Post body pairing one building tag with a list of strings named MainList.
    /// </summary>
    public class BuildMenuTablePost
    {
        public string building_tag { get; set; }
        public List<string> MainList { get; set; }
    }
    /// <summary>
    /// Display version of a menu row: every byte flag and GUID inherited from BuildMenu gets a
    /// matching *_name string, so both the raw value and its label can be sent together.
    /// </summary>
    public class BuildMenuTable: BuildMenu // : //DB tables
    {
        public string main_system_guid_name { get; set; }
        public string sub_system_guid_name { get; set; }
        public string left_drawing_name { get; set; }
        public string right_drawing_name { get; set; }
        public string left_icon_click_name { get; set; }
        public string left_planimetric_click_name { get; set; }
        public string right_icon_click_name { get; set; }
        public string right_planimetric_click_name { get; set; }

        public string floor_guid_name { get; set; }

    }
    /// <summary>
    /// Narrows the SubListIn filter to a single sub system.
    /// </summary>
    public class MenuIn : SubListIn
    {
        public string sub_system_tag { get; set; }
    }

    /// <summary>
    /// Links a sub system to one floor by GUIDs, with byte deleted and status columns.
    /// </summary>
    public class BuildMenuFloor: Actor
    {
        public string sub_system_floor_guid { get; set; }
        public byte deleted { get; set; }
        public byte status { get; set; }
        public string building_guid { get; set; }
        public string main_system_guid { get; set; }
        public string sub_system_guid { get; set; }
        public string floor_guid { get; set; }


    }
    /// <summary>
    /// Adds a string id and display names for the linked main system, sub system and floor GUIDs.
    /// </summary>
    public class BuildMenuFloorTable: BuildMenuFloor
    {
        public string sub_system_floor_id { get; set; }

        public string main_system_guid_name { get; set; }
        public string sub_system_guid_name { get; set; }
        public string floor_guid_name { get; set; }
    }
    /// <summary>
    /// Carries a list of floor strings for one building, main system and sub system, built from the
    /// inherited tags.
    /// </summary>
    public class MenuInfloor: MenuIn
    {
        public List<string> floorlist { get; set; }
    }
}
