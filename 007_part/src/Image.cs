/// <summary>
/// Holds a nullable path and nullable text, both freely settable with no validation.
/// </summary>
public class Image
{
    public string? path { get; set; }
    public string? Text { get; set; }
}
