namespace ELREVEX.Infrastructure.Mag
{
    /// <summary>
    /// A sensor slot with a numeric id, a name and a 3D offset.
    /// </summary>
    public interface ISlot
    {
        int Id { get; set; }
        string Name { get; set; }
        Offset3D Offset { get; set; }
    }
}
