/*
 * Plan model extended with display strings for building, execution and time.
 */
namespace Backend.Models
{
    public class PlanTable : BackgroundServicePlan
    {

        public string building { get; set; }
        public string execution { get; set; }
        public string time { get; set; }

    }
}
