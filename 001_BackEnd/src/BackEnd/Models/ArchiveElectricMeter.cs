/*
 * Plain data holder for one aggregated window of raw readings for a device point: start and end
 * timestamps as strings, count, minimum, maximum, average and sum, a completion byte and a repeat
 * count.
 */
namespace Backend.Models
{
    public class ArchiveElectricMeter
    {
        public string Device_number { get; set; }
        public string Point { get; set; }
        public string Start_timestamp { get; set; }
        public string End_timestamp { get; set; }
        public int Count_rawdata { get; set; }
        public double Min_rawdata { get; set; }
        public double Max_rawdata { get; set; }
        public double Avg_rawdata { get; set; }
        public double Sum_rawdata { get; set; }
        public byte Is_complete { get; set; }
        public double Repeat_times { get; set; }
        
    }
}
