namespace ELREVEX.Model
{
    /// <summary>
    /// A mag that also carries the heading of its latest reading.
    /// </summary>
    public interface IGradiometer : IMag
    {
        double Heading { get; set; }
    }
}
