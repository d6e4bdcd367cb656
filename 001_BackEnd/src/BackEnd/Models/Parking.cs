/*
 * Parking space response: a code plus a payload. The payload lists the total and remaining counts
 * per vehicle type, and each area's name, vehicle type, total, remaining count, description and
 * geocode.
 */
using System.Collections.Generic;

namespace Backend.Models
{
    public class SpaceResponse
    {
        public string? Code { get; set; }
        public Payload? Payload { get; set; }
    }

    public class Payload
    {
        public List<CarType>? Car_types { get; set; }
        public List<Area>? Areas { get; set; }
    }

    /// <summary>
    /// 每層所屬類型（格式：localhost:port/v1/parking/by/floor/:楼层名）
    /// </summary>
    public class CarType
    {
        public int Vehicle_type_id { get; set; }
        public int Total { get; set; }
        public int Remain { get; set; }
    }

    /// <summary>
    /// 每層每個區域只數（格式：localhost:port/v1/parking/by/floor/:楼层名）
    /// </summary>
    public class Area
    {
        public string? Name { get; set; }
        public int Vehicle_type_id { get; set; }
        public int Total { get; set; }
        public int Remain { get; set; }
        public string? AreaDesc { get; set; }
        public EventCode? Geocode { get; set; }
    }
}
