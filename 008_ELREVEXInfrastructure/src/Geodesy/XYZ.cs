/*
 * Holds three mutable double coordinates, set together by the constructor and changeable
 * afterwards through public setters.
 */
namespace ELREVEX.Infrastructure.Geodesy
{
    public class XYZ
    {
        public double x { get; set; }
        public double y { get; set; }
        public double z { get; set; }

        public XYZ(double x, double y, double z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }
    }
}
