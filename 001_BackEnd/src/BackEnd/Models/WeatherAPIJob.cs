/*
 * Declares WeatherAPIJob as a class with no members.
 */
namespace Backend.Models
{
    public class WeatherAPIJob
    {

    }
}
