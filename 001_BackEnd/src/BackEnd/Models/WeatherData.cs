/*
 * Classes that mirror the JSON of Central Weather Bureau open-data responses for New Taipei: a
 * 36-hour forecast, earthquake reports and rain alerts, plus a flat row for showing current
 * weather. Root and Root2 share the Success and Result header from Publicclass and differ only in
 * their Records body. Reading one forecast value walks the Locations, Location, WeatherElement,
 * Time and ElementValue lists in turn. Nearly all values are held as strings.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    #region 中央氣象局 新北市-天氣預報 36小時預報
    public class Publicclass
    {
        /// <summary>
        /// Success is typed as string rather than bool, so whatever the JSON holds is kept as text.
        /// </summary>
        public string Success { get; set; }
        public Result Result { get; set; }

    }

    public class Result
    {
        public string Resource_id { get; set; }

        /// <summary>
        /// Lists the fields of the returned resource, each by id and type.
        /// </summary>
        public List<FieldsItem> Fields { get; set; }
    }

    public class FieldsItem
    {
        public string Id { get; set; }
        public string Type { get; set; }
    }


    /// <summary>
    /// 根類別
    /// </summary>
    public class Root : Publicclass
    {
        public Records1 Records { get; set; }
    }
    public class Records1
    {
        public List<LocationsItem> Locations { get; set; }
    }
    /// <summary>
    /// 地圖種類
    /// </summary>
    public class LocationsItem
    {
        public string DatasetDescription { get; set; }
        public string LocationsName { get; set; }
        public string Dataid { get; set; }
        /// <summary>
        /// One LocationDetail per place within this dataset.
        /// </summary>
        public List<LocationDetail> Location { get; set; }
    }
    /// <summary>
    /// 明細
    /// </summary>
    public class LocationDetail
    {
        public string LocationName { get; set; }
        public string Geocode { get; set; }
        /// <summary>
        /// Lat and Lon are kept as strings, not numbers.
        /// </summary>
        public string Lat { get; set; }
        public string Lon { get; set; }
        public List<WeatherElementItem> WeatherElement { get; set; }
    }
    public class WeatherElementItem
    {
        public string ElementName { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Each element, such as one forecast measure, carries its own list of time slots.
        /// </summary>
        public List<TimeItem> Time { get; set; }
    }
    public class TimeItem
    {
        public string StartTime { get; set; }
        public string EndTime { get; set; }
        public string DataTime { get; set; }
        public List<ElementValueItem> ElementValue { get; set; }
    }
    public class ElementValueItem
    {
        /// <summary>
        /// Value and its Measures unit are both text, so numeric values need parsing before
        /// arithmetic.
        /// </summary>
        public string Value { get; set; }
        public string Measures { get; set; }
    }
    #endregion

    #region 抓取目前天氣資訊
    /// <summary>
    /// One stored weather reading: a type name and its value as text.
    /// </summary>
    public class ShowWeather
    {
        public int id { get; set; }
        public string weather_type { get; set; }

        public string get_value { get; set; }
    }
    #endregion

    #region 中央氣象局 新北市-地震特報
    public class values
    {
        public string valuename { get; set; }
        public string value { get; set; }
    }
    /// <summary>
    /// Pairs an area description with a single named geocode value.
    /// </summary>
    public class areas
    {
        public string areaDesc { get; set; }
        public values geocode { get; set; }
    }


    /// <summary>
    /// 上方大氣象底類別
    /// </summary>
    public class Root2 : Publicclass
    {
        /// <summary>
        /// Earthquake payload sits under Records, next to the inherited Success and Result.
        /// </summary>
        public Records2 Records { get; set; }
    }


    /// <summary>
    /// 大項
    /// </summary>
    public class Records2
    {
        public string DatasetDescription { get; set; }
        public List<Earthquake> Earthquake { get; set; }
    }

    /// <summary>
    /// 小項資料內容
    /// </summary>
    public class EarthquakeInfo
    {
        public string OriginTime { get; set; }

        public string Source { get; set; }

        /// <summary>
        /// Depth is reused below as a plain value-and-unit pair for latitude, longitude and area
        /// intensity, not only for depth.
        /// </summary>
        public Depth Depth { get; set; }

        /// <summary>
        /// 地震經緯度
        /// </summary>
        public EpiCenter EpiCenter { get; set; }

        /// <summary>
        /// 地震大小
        /// </summary>
        public Magnitude Magnitude { get; set; }
    }

    /// <summary>
    /// 深度
    /// </summary>
    public class Depth
    {
        public string Value { get; set; }

        public string Unit { get; set; }
    }

    /// <summary>
    /// 地震經緯度
    /// </summary>
    public class EpiCenter
    {
        public string Location { get; set; }
        public Depth EpiCenterLat { get; set; }
        public Depth EpiCenterLon { get; set; }
    }
    /// <summary>
    /// 規模
    /// </summary>
    public class Magnitude
    {
        public string MagnitudeType { get; set; }
        /// <summary>
        /// Typed as double, unlike the string fields around it.
        /// </summary>
        public double MagnitudeValue { get; set; }
    }

    
    /// <summary>
    /// 震度資料集
    /// </summary>
    public class Intensity
    {
        /// <summary>
        /// One entry per area that reported shaking.
        /// </summary>
        public List<ShakingArea> ShakingArea { get; set; }
    }


    /// <summary>
    /// 震度資料內容
    /// </summary>
    public class ShakingArea
    {
        /// <summary>
        /// 區域名
        /// </summary>
        public string AreaDesc { get; set; }

        public string AreaName { get; set; }

        /// <summary>
        /// 資訊狀態
        /// </summary>
        public string InfoStatus { get; set; }

        /// <summary>
        /// 簡易震度
        /// </summary>
        public Depth AreaIntensity { get; set; }
    }
    #endregion
    #region 中央氣象局 新北市-降雨
    /// <summary>
    /// RainAPI wraps an Alert and RainAPIInfoList wraps an Alert2, each under the Alert property.
    /// </summary>
    public class RainAPI
    {
        public Alert Alert { get; set; }
    }

    public class RainAPIInfoList
    {
        public Alert2 Alert { get; set; }
    }

    /// <summary>
    /// Named code value held as two strings.
    /// </summary>
    public class EventCode
    {
        public string ValueName { get; set; }
        public string Value { get; set; }
    }

    #endregion
}
